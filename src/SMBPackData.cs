/*
 * Holds one pack's map name, room names, icon path and the ID that Process sets.
 */
using System.Collections.Generic;

namespace CelesteSMB;

public class SMBPackData
{
    public string MapName;
    public List<string> RoomNames;
    public string Icon;
    public string PackID;

    public void Process(string id)
    {
        PackID = id;
    }
}
