// The start (host): the one generic scene builder. It does what a scene file would: creates objects with
// their components and hooks up their serialized fields, as the engine's editor would have them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Builder
	{
		static readonly Assembly game = typeof(ProjectSettingsSceneLoader).Assembly;

		// The components this scene's build has made, and its root components (always reused by fields).
		static readonly List<Component> made = new List<Component>();
		static readonly List<Component> roots = new List<Component>();
		static readonly HashSet<object> filled = new HashSet<object>();
		static readonly HashSet<Component> inPrefab = new HashSet<Component>();

		public static void Clear()
		{
			made.Clear();
			roots.Clear();
			filled.Clear();
			inPrefab.Clear();
		}

		// Set while the roots made go into a prefab (Scenes.Asset).
		public static Transform under;

		// A root object of the scene carrying T; its fields are filled by FillAll, after every root exists.
		public static T Root<T>(string name) where T : Component
		{
			T c = (T)Create(typeof(T), name, under, under != null);
			roots.Add(c);
			return c;
		}

		// T added to the object of a root, as a root of its own.
		public static T Add<T>(Component on) where T : Component
		{
			T c = on.gameObject.GetComponent<T>() ?? on.gameObject.AddComponent<T>();
			made.Add(c);
			roots.Add(c);
			if (under != null)
				inPrefab.Add(c);
			return c;
		}

		public static void FillAll()
		{
			foreach (Component c in roots.ToArray())
				Fill(c, inPrefab.Contains(c), 0);
		}

		// A child of parent carrying T, its fields filled.
		public static T Child<T>(Component parent, string name) where T : Component
		{
			T c = (T)Create(typeof(T), name, parent.transform, under != null);
			Fill(c, under != null, 0);
			return c;
		}

		// A prefab (outside the scene until Instantiate copies it) carrying T, its fields filled.
		public static T Prefab<T>(string name) where T : Component
		{
			T c = (T)Create(typeof(T), name, null, true);
			Fill(c, true, 0);
			return c;
		}

		// T added to the object (a GameObject or a component's), its fields filled.
		public static T With<T>(object on) where T : Component
		{
			GameObject go = on as GameObject ?? ((Component)on).gameObject;
			T c = go.GetComponent<T>() ?? go.AddComponent<T>();
			made.Add(c);
			Fill(c, under != null, 0);
			return c;
		}

		public static T Find<T>() where T : Component
		{
			return (T)Existing(typeof(T), true);
		}

		static Component Create(Type type, string name, Transform parent, bool prefab)
		{
			GameObject go = prefab && parent == null ? EngineLoop.NewPrefab(name) : new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (type == typeof(UICamera))
				go.AddComponent<Camera>();
			Component c = go.GetComponent(type) ?? go.AddComponent(type);
			if (IsWindow(type.Name) && !typeof(Window).IsAssignableFrom(type) && go.GetComponent<Window>() == null)
				go.AddComponent<Window>();
			if (IsButton(type.Name) || IsButton(name) || type == typeof(UIButton))
			{
				if (go.GetComponent<UIButton>() == null) go.AddComponent<UIButton>();
				if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
			}
			made.Add(c);
			if (prefab)
				inPrefab.Add(c);
			return c;
		}

		static bool IsButton(string name)
		{
			return name.TrimEnd(' ', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9').TrimEnd('s').EndsWith("button", StringComparison.OrdinalIgnoreCase);
		}

		// Types shown as pop-ups besides the windows (one per scene, starting hidden).
		public static readonly HashSet<string> popups = new HashSet<string>();

		static bool IsWindow(string name)
		{
			return name.EndsWith("Window", StringComparison.OrdinalIgnoreCase) && !name.StartsWith("Show") || popups.Contains(name);
		}

		static bool IsGame(Type type)
		{
			return type.Assembly == game;
		}

		// A game's own component of exactly this type that the scene already has: a root, or, for a
		// singleton (a static field of its type) or a window, one made before or kept from the last scene.
		static Component Existing(Type type, bool any, bool prefab = false)
		{
			foreach (Component c in roots)
				if (c != null && c.GetType() == type) return c;
			if (prefab || type == typeof(Window) || !any && !IsWindow(type.Name) && !HasStaticSelf(type)) return null;
			foreach (Component c in made)
				if (c != null && c.GetType() == type && !inPrefab.Contains(c)) return c;
			foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(type))
				if (o.GetType() == type) return (Component)o;
			return null;
		}

		static bool HasStaticSelf(Type type)
		{
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.FieldType.IsAssignableFrom(type) && f.FieldType != typeof(object)) return true;
			return false;
		}

		// Fills the serialized fields of a game's own component or [Serializable] object as a scene file
		// would: strings "", lists empty, [Serializable] objects new, assets blank; a GameObject or
		// component field gets a new child named after the field (a prefab when the field is named like
		// one), an array of them three (one deeper down, none of an abstract type); a game's own
		// component reuses a root of the scene, or a singleton or window it already has; a window starts
		// hidden under the windows panel.
		// Values already set stay; object fields hidden from the editor or set by the component's own
		// code (Wiring) are left to it (arrays of them empty); then the components its code expects beside it or on its
		// fields' objects are added (Wiring).
		public static void Fill(object target, bool prefab, int depth)
		{
			if (target == null || !IsGame(target.GetType()) || depth > 6 || !filled.Add(target))
				return;
			Component owner = target as Component;
			for (Type t = target.GetType(); t != null && IsGame(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					object value = f.GetValue(target);
					Type ft = f.FieldType;
					bool byCode = value == null && (f.IsDefined(typeof(HideInInspector), false) || owner != null && Wiring.Assigned(t).Contains(f));
					if (byCode && typeof(UnityEngine.Object).IsAssignableFrom(ft)) continue;
					bool isPrefab = prefab || f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
					if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
					{
						Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
						if (value == null)
						{
							int n = !ft.IsArray || byCode ? 0 : IsObjectField(et) && !et.IsAbstract ? (depth < 2 ? 3 : 1) : IsGame(et) && et.IsClass && et.IsDefined(typeof(SerializableAttribute), false) ? 1 : 0;
							value = ft.IsArray ? (object)Array.CreateInstance(et, n) : Activator.CreateInstance(ft);
							if (!ft.IsArray)
								for (int i = 0; i < n; i++) ((IList)value).Add(null);
							f.SetValue(target, value);
						}
						IList list = (IList)value;
						for (int i = 0; i < list.Count; i++)
							list[i] = Make(et, list[i], f.Name + " " + (i + 1), owner, isPrefab, depth);
					}
					else
					{
						object made = Make(ft, value, f.Name, owner, isPrefab, depth);
						if (!ReferenceEquals(made, value))
							f.SetValue(target, made);
					}
				}
				if (owner != null)
					foreach (KeyValuePair<FieldInfo, Type> expected in Wiring.Expected(t))
						Companion(expected.Key == null ? owner : expected.Key.GetValue(target), expected.Value, prefab, depth);
			}
		}

		// Adds the component the code expects on that object (a component's or a GameObject).
		static void Companion(object on, Type type, bool prefab, int depth)
		{
			GameObject go = on as GameObject ?? (on is Component && (Component)on != null ? ((Component)on).gameObject : null);
			if (go == null || go.GetComponent(type) != null || typeof(Collider).IsAssignableFrom(type) && go.GetComponent<Collider>() != null) return;
			Component c = go.AddComponent(type);
			made.Add(c);
			if (prefab)
				inPrefab.Add(c);
			Fill(c, prefab, depth + 1);
		}

		// A [Serializable] object as Unity makes it: with the constructor that takes nothing (or a params array).
		static object New(Type type)
		{
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length == 0) return ctor.Invoke(null);
				if (ps.Length == 1 && ps[0].IsDefined(typeof(ParamArrayAttribute), false))
					return ctor.Invoke(new object[] { Array.CreateInstance(ps[0].ParameterType.GetElementType(), 0) });
			}
			return null;
		}

		// An asset (clip, texture, material, ...): blank, as missing art is.
		static object Blank(Type type, string name)
		{
			UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		static bool IsObjectField(Type t)
		{
			return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
		}

		static object Make(Type type, object value, string name, Component owner, bool prefab, int depth)
		{
			if (type == typeof(string))
				return value ?? "";
			if (type == typeof(GameObject))
			{
				if (value != null) return value;
				Component c = Create(typeof(Transform), name, owner != null ? owner.transform : null, prefab);
				if (IsWindow(name)) c.gameObject.SetActive(false);
				return c.gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				Component c = value as Component;
				if (c == null)
				{
					if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Behaviour)) return value;
					if (owner != null && !IsGame(type) && type != typeof(Transform) && owner.GetComponent(type) != null)
						return owner.GetComponent(type);
					c = IsGame(type) ? Existing(type, false, prefab) : null;
					if (c == null)
					{
						bool window = IsWindow(type.Name) || IsWindow(name);
						Component panel = window && !prefab ? Existing(typeof(WindowsPanel), true) : null;
						Transform parent = panel != null ? panel.transform : owner != null ? owner.transform : null;
						c = Create(type, name, parent, prefab);
						if (window) c.gameObject.SetActive(false);
					}
				}
				if (!roots.Contains(c))
					Fill(c, prefab || inPrefab.Contains(c), depth + 1);
				return c;
			}
			if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(UnityEngine.Object))
				return value ?? Blank(type, name);
			if (type.IsValueType || type.IsInterface || type.IsAbstract || type == typeof(object) || !type.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(type))
				return value;
			if (value == null)
				value = New(type);
			Fill(value, prefab, depth + 1);
			return value;
		}
	}
}
