// Stand-in for the Everest mod loader: it reads the mod's everest.yaml, loads its DLL, makes its
// module, finds its custom entities and stylegrounds, keeps its save data as YAML, and offers the
// hooks the mod adds (On.Celeste.* as plain events, Everest.Events.*). Also FMOD's event instance,
// which does nothing: nothing sounds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod
{
	public class EverestModuleMetadata
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public string DLL { get; set; }
	}

	public class EverestModuleSaveData { }

	public abstract class EverestModule
	{
		public EverestModuleMetadata Metadata;
		public EverestModuleSaveData _SaveData;
		public virtual Type SaveDataType => null;

		public abstract void Load();

		public abstract void Unload();

		public virtual void LoadContent(bool firstLoad) { }

		private string SavePath(int index) => Path.Combine(UserIO.SavePath, $"{index}-{Metadata.Name}.yaml");

		public virtual void LoadSaveData(int index)
		{
			if (SaveDataType == null)
				return;
			_SaveData = File.Exists(SavePath(index))
				? (EverestModuleSaveData)new Deserializer().Deserialize(File.ReadAllText(SavePath(index)), SaveDataType)
				: (EverestModuleSaveData)Activator.CreateInstance(SaveDataType);
		}

		public virtual void SaveSaveData(int index)
		{
			if (_SaveData == null)
				return;
			Directory.CreateDirectory(UserIO.SavePath);
			File.WriteAllText(SavePath(index), new Serializer().Serialize(_SaveData));
		}
	}

	public class ModAsset
	{
		public string File;

		/// <summary>
		/// A malformed file throws out of this stub, whereas Everest's own TryDeserialize catches
		/// the error and returns false.
		/// </summary>
		public bool TryDeserialize<T>(out T result)
		{
			result = new Deserializer().Deserialize<T>(System.IO.File.ReadAllText(File));
			return result != null;
		}
	}

	public static class Logger
	{
		/// <summary>The game's log file is not kept here.</summary>
		public static void Log(string tag, string str) { }
	}

	public static class Everest
	{
		public static readonly List<EverestModule> Modules = new();
		private static readonly Dictionary<string, ConstructorInfo> entityLoaders = new(), backdropLoaders = new();

		/// <summary>Boots with the mod in <paramref name="modFolder"/> (its everest.yaml names its DLL)
		/// and further content folders: unloads what ran before, loads dialog and maps, makes and loads
		/// the module, its content and the save data of file 0.</summary>
		public static void Boot(string modFolder, params string[] contentFolders)
		{
			Engine.Clear();
			foreach (EverestModule old in Modules)
				old.Unload();
			Modules.Clear();
			Content.Roots.Clear();
			Content.Roots.Add(modFolder);
			Content.Roots.AddRange(contentFolders);
			SaveData.Instance = new SaveData();
			Dialog.Load();
			AreaData.Load();
			foreach (EverestModuleMetadata meta in new Deserializer().Deserialize<List<EverestModuleMetadata>>(File.ReadAllText(Path.Combine(modFolder, "everest.yaml"))))
			{
				string name = Path.GetFileNameWithoutExtension(meta.DLL);
				Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
					?? Assembly.LoadFrom(Path.GetFullPath(Path.Combine(modFolder, meta.DLL)));
				foreach (Type type in assembly.GetTypes())
				{
					foreach (Entities.CustomEntityAttribute attribute in type.GetCustomAttributes<Entities.CustomEntityAttribute>())
						foreach (string id in attribute.IDs)
							entityLoaders[id] = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2) });
					foreach (Backdrops.CustomBackdropAttribute attribute in type.GetCustomAttributes<Backdrops.CustomBackdropAttribute>())
						foreach (string id in attribute.IDs)
							backdropLoaders[id] = type.GetConstructor(new[] { typeof(BinaryPacker.Element) });
				}
				EverestModule module = (EverestModule)Activator.CreateInstance(assembly.GetTypes().First(t => t.IsSubclassOf(typeof(EverestModule))));
				module.Metadata = meta;
				Modules.Add(module);
				module.Load();
				module.LoadContent(true);
				module.LoadSaveData(0);
			}
		}

		public static Entity CreateEntity(EntityData data, Vector2 offset) =>
			entityLoaders.TryGetValue(data.Name, out ConstructorInfo ctor) ? (Entity)ctor.Invoke(new object[] { data, offset }) : null;

		public static Backdrop CreateBackdrop(BinaryPacker.Element element) =>
			backdropLoaders.TryGetValue(element.Name, out ConstructorInfo ctor) ? (Backdrop)ctor.Invoke(new object[] { element }) : null;

		/// <summary>The content roots, the mod's folder first; a later root's file wins.</summary>
		public static class Content
		{
			public static readonly List<string> Roots = new();

			public static IEnumerable<string> FindAll(string path) =>
				Roots.Select(r => Path.Combine(r, path)).Where(System.IO.File.Exists);

			public static string Find(string path) => FindAll(path).LastOrDefault();

			public static bool TryGet(string path, out ModAsset asset)
			{
				string file = Find(path + ".yaml");
				asset = file == null ? null : new ModAsset { File = file };
				return asset != null;
			}
		}

		public static class Events
		{
			public static class Player
			{
				public static event Action<global::Celeste.Player> OnSpawn;

				internal static void Spawn(global::Celeste.Player player) => OnSpawn?.Invoke(player);
			}
		}
	}
}

namespace Celeste.Mod.Entities
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomEntityAttribute : Attribute
	{
		public string[] IDs;

		public CustomEntityAttribute(params string[] ids) => IDs = ids;
	}
}

namespace Celeste.Mod.Backdrops
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomBackdropAttribute : Attribute
	{
		public string[] IDs;

		public CustomBackdropAttribute(params string[] ids) => IDs = ids;
	}
}

namespace FMOD.Studio
{
	public class EventInstance
	{
		public void setParameterValue(string name, float value) { }

		public void setVolume(float volume) { }
	}
}

namespace On.Celeste
{
	internal static class Hooks
	{
		/// <summary>Wraps the original in each hook, the last added outermost.</summary>
		internal static TOrig Chain<THook, TOrig>(THook hooks, TOrig orig, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
		{
			foreach (THook hook in hooks?.GetInvocationList().Cast<THook>() ?? Enumerable.Empty<THook>())
				orig = wrap(hook, orig);
			return orig;
		}
	}

	public static class Level
	{
		public delegate void orig_LoadLevel(global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
		public delegate void hook_LoadLevel(orig_LoadLevel orig, global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
		public delegate void orig_Reload(global::Celeste.Level self);
		public delegate void hook_Reload(orig_Reload orig, global::Celeste.Level self);
		public delegate void orig_Pause(global::Celeste.Level self, int startIndex, bool minimal, bool quickReset);
		public delegate void hook_Pause(orig_Pause orig, global::Celeste.Level self, int startIndex, bool minimal, bool quickReset);

		public static event hook_LoadLevel LoadLevel;
		public static event hook_Reload Reload;
		public static event hook_Pause Pause;

		internal static orig_LoadLevel Chain(orig_LoadLevel orig) => Hooks.Chain(LoadLevel, orig, (h, o) => (s, i, f) => h(o, s, i, f));

		internal static orig_Reload Chain(orig_Reload orig) => Hooks.Chain(Reload, orig, (h, o) => s => h(o, s));

		internal static orig_Pause Chain(orig_Pause orig) => Hooks.Chain(Pause, orig, (h, o) => (s, i, m, q) => h(o, s, i, m, q));
	}

	public static class Player
	{
		public delegate global::Celeste.PlayerDeadBody orig_Die(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
		public delegate global::Celeste.PlayerDeadBody hook_Die(orig_Die orig, global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);

		public static event hook_Die Die;

		internal static orig_Die Chain(orig_Die orig) => Hooks.Chain(Die, orig, (h, o) => (s, d, e, r) => h(o, s, d, e, r));
	}

	public static class OuiChapterPanel
	{
		public delegate IEnumerator orig_Enter(global::Celeste.OuiChapterPanel self, global::Celeste.Oui from);
		public delegate IEnumerator hook_Enter(orig_Enter orig, global::Celeste.OuiChapterPanel self, global::Celeste.Oui from);

		public static event hook_Enter Enter;

		internal static orig_Enter Chain(orig_Enter orig) => Hooks.Chain(Enter, orig, (h, o) => (s, f) => h(o, s, f));
	}
}
