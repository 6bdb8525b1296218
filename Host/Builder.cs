// Builds objects of the game's real classes from compact tables (Scenes.cs), with a generic filler that gives each
// component's unset references new objects of their declared types. Table lines:
//   "[-|?|!]path: Type.. @Layer x,y,z"  an object (its missing parents too) and its components; '-' starts inactive,
//                                '?' only in bot mode, '!' an asset (a prefab the scene refers to); then its layer and position
//   "Type & Type.. Name:Type"    what is made beside every such component: components, and children by name
//   "path>/target[:Method]"      a click on path (a button) opens target, or sends it Method
//   "path~/target:Type.field"    the text of the input at path goes on each change into that field (NGUI's PropertyBinding)
//   "path~/target:Method"        each change of the input at path sends target Method
//   "Type.field=spec", "/path.field=spec", "/path:Type.field=spec"   what a field (or property) gets; an unset reference
//                                of the game's classes gets the child of the field's name, the table's only object of
//                                its class, or else a new child (inactive for the game's classes), unless the spec says:
//      /path,/path     objects of the table (their component of the field's type)     self   this object's component
//      -               nothing: the code sets it at run time                          [n]..  n elements of the rest's kind
//      +Type.. on|off  a new child with these components too                          prefab Type.. @Layer   a new asset
//      a value         number, true/false, text, Layer|Layer (LayerMask), x,y,z (Vector3)
//   "Type.home=/path"            where new objects for fields of that type go (instead of under the field's object)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

class Builder
{
	static readonly Assembly game = typeof(MenuUI).Assembly;
	static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();	// assets, built once
	static int slot;		// clickable UI objects stand apart, so that a touch ray finds one

	readonly Dictionary<string, string> specs = new Dictionary<string, string>();
	readonly Dictionary<Type, string[]> beside = new Dictionary<Type, string[]>();
	readonly Dictionary<Type, List<Component>> declared = new Dictionary<Type, List<Component>>();
	readonly Queue<Component> unfilled = new Queue<Component>();
	readonly List<GameObject> roots = new List<GameObject>();
	readonly List<GameObject> assets = new List<GameObject>();
	readonly GameObject root;		// a prefab's root (paths are relative to it), or null for a scene

	Builder(GameObject root, string[][] tables)
	{
		this.root = root;
		if (root != null) roots.Add(root);
		var objects = new List<string>();
		var openers = new List<string>();
		foreach (string line in tables.SelectMany(t => t))
		{
			if (line.Contains(" & ")) beside[TypeOf(line.Substring(0, line.IndexOf(" & ")))] = Split(line.Substring(line.IndexOf(" & ") + 3));
			else if (line.Contains("=")) specs[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
			else if (line.Contains(">") || line.Contains("~")) openers.Add(line);
			else objects.Add(line);
		}
		foreach (string line in objects) Declare(line);
		while (unfilled.Count > 0) Fill(unfilled.Dequeue());
		foreach (string line in openers) Open(line);
		while (unfilled.Count > 0) Fill(unfilled.Dequeue());
		foreach (GameObject go in assets) Resources.MakePrefab(go);
	}

	/// <summary>Builds the tables' objects in the scene (or anywhere outside a scene build: they live at once).</summary>
	public static GameObject[] Scene(params string[][] tables) { return new Builder(null, tables).roots.ToArray(); }

	/// <summary>A prefab (an asset) built from the tables; their paths are relative to it ("" is the prefab itself).</summary>
	public static GameObject Prefab(string name, params string[][] tables)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		new Builder(go, tables);
		Resources.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	void Declare(string line)
	{
		string path = line.Split(':')[0].Trim(), active = path.StartsWith("-") ? "off" : path.StartsWith("?") ? "bot" : "on";
		GameObject go = At(path.TrimStart('-', '?', '!'), true);
		if (path.StartsWith("!")) assets.Add(go);
		string[] words = line.Contains(":") ? Split(line.Substring(line.IndexOf(':') + 1)) : new string[0];
		foreach (string w in words)
			if (w.StartsWith("@")) go.layer = LayerMask.NameToLayer(w.Substring(1).Replace('_', ' '));
			else if (w.Contains(",")) go.transform.position = (Vector3)Value(typeof(Vector3), w);
		if (go != root) go.SetActive(active == "on" || active == "bot" && MenuUI.BotMode);
		foreach (string w in words)
			if (!w.StartsWith("@") && !w.Contains(","))
			{
				Component c = Add(go, TypeOf(w));
				if (!declared.ContainsKey(c.GetType())) declared[c.GetType()] = new List<Component>();
				declared[c.GetType()].Add(c);
			}
	}

	// The object at a path of the table, made (with its parents) when missing
	GameObject At(string path, bool make)
	{
		GameObject go = root;
		foreach (string name in path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			Transform child = go == null ? roots.Where(r => r.name == name).Select(r => r.transform).FirstOrDefault() : go.transform.Find(name);
			if (child == null && !make) return null;
			go = child != null ? child.gameObject : New(name, go == null ? null : go.transform, true);
		}
		return go;
	}

	GameObject New(string name, Transform parent, bool active)
	{
		GameObject go = new GameObject(name);
		if (parent == null) roots.Add(go);
		else
		{
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.layer = parent.gameObject.layer;
		}
		go.SetActive(active);
		return go;
	}

	// A component and what is made beside it; the filler fills it later
	Component Add(GameObject go, Type type)
	{
		Component c = go.GetComponent(type);
		if (c != null && c.GetType() == type) return c;
		c = go.AddComponent(type);
		unfilled.Enqueue(c);
		if (c is Collider && go.layer == LayerMask.NameToLayer("UI")) go.transform.position = new Vector3(20 * ++slot, 0, 0);
		if (c is Renderer) ((Renderer)c).sharedMaterial = (Material)Asset(typeof(Material), go.name);
		for (Type t = type; t != null; t = t.BaseType)
			if (beside.ContainsKey(t))
				foreach (string w in beside[t])
					if (w.Contains(":")) Add(go.transform.Find(w.Split(':')[0]) != null ? go.transform.Find(w.Split(':')[0]).gameObject : New(w.Split(':')[0], go.transform, true), TypeOf(w.Split(':')[1]));
					else Add(go, TypeOf(w));
		return c;
	}

	void Fill(Component c)
	{
		for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(HideInInspector), true)) continue;
				string spec = Spec(c, f.Name);
				if (spec == "-" || spec == null && c.GetType().Assembly != game) continue;
				Type element = Element(f.FieldType);
				object value = f.GetValue(c);
				if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
				{
					if (value as UnityEngine.Object == null) f.SetValue(c, One(c, f.Name, f.FieldType, spec, Key(c, f.Name)));
				}
				else if (element != null)
				{
					if (value == null || ((IList)value).Count == 0) f.SetValue(c, Many(c, f, element, spec));
				}
				else if (spec != null) f.SetValue(c, Value(f.FieldType, spec));
			}
		foreach (PropertyInfo p in c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
		{
			string spec = p.CanWrite && p.GetIndexParameters().Length == 0 ? Spec(c, p.Name) : null;
			if (spec != null && spec != "-") p.SetValue(c, Value(p.PropertyType, spec));
		}
	}

	// The spec for this object's field, then for its class's (or a base class's)
	string Spec(Component c, string member)
	{
		string spec, path = "/" + PathOf(c.transform);
		for (Type t = c.GetType(); t != null; t = t.BaseType)
			if (specs.TryGetValue(path + ":" + t.Name + "." + member, out spec)) return spec;
		if (specs.TryGetValue(path + "." + member, out spec)) return spec;
		for (Type t = c.GetType(); t != null; t = t.BaseType)
			if (specs.TryGetValue(t.Name + "." + member, out spec)) return spec;
		return null;
	}

	string PathOf(Transform t)
	{
		if (root != null && t == root.transform) return "";
		return t.parent == null || root != null && t.parent == root.transform ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	static string Key(Component c, string member) { return c.GetType().Name + "." + member; }

	object One(Component c, string name, Type type, string spec, string key)
	{
		string[] words = spec == null ? new string[0] : Split(spec.Replace("+", " "));
		if (spec != null && spec.StartsWith("/")) return Ref(spec.Split(',')[0], type);
		if (spec == "self") return type == typeof(GameObject) ? (object)c.gameObject : c.GetComponent(type);
		if (words.Length > 0 && words[0] == "prefab") return PrefabFor(key, name, type, words.Skip(1));
		List<Component> shared;
		Transform named = spec == null ? c.transform.Find(name) : null;
		if (named != null && (type == typeof(GameObject) || named.GetComponent(type) != null)) return type == typeof(GameObject) ? (object)named.gameObject : named.GetComponent(type);
		if (spec == null && type.Assembly == game && declared.TryGetValue(type, out shared) && shared.Count == 1) return shared[0];
		if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Asset(type, name);
		// a new object of the game's classes starts inactive (for a plain field's type, its extra components tell)
		Type kind = type == typeof(GameObject) ? null : Concrete(type);
		bool active = words.Contains("on") || !words.Contains("off") && !(kind != null ? new[] { kind } : words.Where(w => !w.StartsWith("@")).Select(TypeOf)).Any(t => t.Assembly == game);
		string home;
		GameObject go = New(name, specs.TryGetValue(type.Name + ".home", out home) ? At(home, true).transform : c.transform, active);
		return Made(go, type, words);
	}

	object Made(GameObject go, Type type, IEnumerable<string> words)
	{
		foreach (string w in words.Where(w => w != "on" && w != "off"))
			if (w.StartsWith("@")) go.layer = LayerMask.NameToLayer(w.Substring(1).Replace('_', ' '));
			else Add(go, TypeOf(w));
		if (type == typeof(GameObject)) return go;
		Type concrete = Concrete(type);
		return concrete == null ? go.transform : Add(go, concrete);
	}

	object PrefabFor(string key, string name, Type type, IEnumerable<string> words)
	{
		GameObject go;
		if (!prefabs.TryGetValue(key, out go))
		{
			go = new GameObject(name);
			go.SetActive(false);
			Builder inner = new Builder(go, new[] { specs.Select(s => s.Key + "=" + s.Value).Concat(beside.Select(b => b.Key.Name + " & " + string.Join(" ", b.Value))).ToArray() });
			inner.Made(go, type, words);
			while (inner.unfilled.Count > 0) inner.Fill(inner.unfilled.Dequeue());
			Resources.MakePrefab(go);
			go.SetActive(true);
			prefabs[key] = go;
		}
		return type == typeof(GameObject) ? (object)go : go.GetComponent(type);
	}

	object Many(Component c, FieldInfo f, Type element, string spec)
	{
		int n = 1;
		if (spec != null && spec.StartsWith("["))
		{
			n = int.Parse(spec.Substring(1, spec.IndexOf(']') - 1));
			spec = spec.Substring(spec.IndexOf(']') + 1).Trim();
			if (spec == "") spec = null;
		}
		List<object> items = new List<object>();
		if (spec != null && spec.StartsWith("/")) items.AddRange(spec.Split(',').Select(p => Ref(p.Trim(), element)));
		else for (int i = 0; i < n; i++) items.Add(One(c, f.Name + i, element, spec, Key(c, f.Name) + i));
		if (f.FieldType.IsArray)
		{
			Array array = Array.CreateInstance(element, items.Count);
			for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
			return array;
		}
		IList list = (IList)Activator.CreateInstance(f.FieldType);
		foreach (object item in items) list.Add(item);
		return list;
	}

	object Ref(string path, Type type)
	{
		GameObject go = At(path, false);
		if (go == null) throw new ArgumentException("No object at " + path);
		if (type == typeof(GameObject)) return go;
		Component c = go.GetComponent(type);
		if (c == null) throw new ArgumentException("No " + type.Name + " at " + path);
		return c;
	}

	void Open(string line)
	{
		if (line.Contains("~"))
		{
			string[] parts = line.Split('~', ':');
			UIInput input = (UIInput)Ref(parts[0], typeof(UIInput));
			if (!parts[2].Contains("."))
			{
				GameObject receiver = At(parts[1], false);
				EventDelegate.Add(input.onChange, () => receiver.SendMessage(parts[2]));
				return;
			}
			Component bound = (Component)Ref(parts[1], TypeOf(parts[2].Split('.')[0]));
			FieldInfo field = bound.GetType().GetField(parts[2].Split('.')[1]);
			EventDelegate.Add(input.onChange, () => field.SetValue(bound, input.value));
			return;
		}
		string source = line.Substring(0, line.IndexOf('>')), target = line.Substring(line.IndexOf('>') + 1), method = null;
		if (target.Contains(":"))
		{
			method = target.Substring(target.IndexOf(':') + 1);
			target = target.Substring(0, target.IndexOf(':'));
		}
		GameObject go = At(source, false) ?? At(source, true);
		UIButton button = go.GetComponent<UIButton>() ?? (UIButton)Add(go, typeof(UIButton));
		GameObject to = At(target, false);
		EventDelegate.Add(button.onClick, () => { if (method == null) to.SetActive(true); else to.SendMessage(method); });
	}

	static object Asset(Type type, string name)
	{
		UnityEngine.Object asset;
		if (type == typeof(AudioClip)) asset = AudioClip.Create(name, 44100, 1, 44100, false);
		else if (typeof(Texture).IsAssignableFrom(type)) asset = new Texture2D(1, 1);
		else asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
		asset.name = name;
		return asset;
	}

	// The type a field's new object gets: the declared one, or for an abstract one a concrete kind
	static Type Concrete(Type type)
	{
		if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform)) return null;
		if (type == typeof(Collider)) return typeof(BoxCollider);
		if (type == typeof(Renderer)) return typeof(MeshRenderer);
		if (type == typeof(UIRect) || type == typeof(UIBasicSprite)) return typeof(UISprite);
		return type;
	}

	static Type Element(Type type)
	{
		Type e = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
		return e != null && (e == typeof(GameObject) || typeof(UnityEngine.Object).IsAssignableFrom(e)) ? e : null;
	}

	static object Value(Type type, string text)
	{
		text = text.Trim();
		if (type == typeof(string)) return text;
		if (type == typeof(bool)) return bool.Parse(text);
		if (type.IsEnum) return Enum.Parse(type, text);
		int number;
		if (type == typeof(int) && !int.TryParse(text, out number) || type == typeof(LayerMask))
		{
			int mask = text.Split('|').Aggregate(0, (m, n) => m | 1 << LayerMask.NameToLayer(n));
			return type == typeof(int) ? (object)mask : (LayerMask)mask;
		}
		if (type == typeof(Vector3))
		{
			float[] v = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			return new Vector3(v[0], v[1], v[2]);
		}
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static Type TypeOf(string name)
	{
		Type type;
		if (types.Count == 0)
			foreach (Assembly a in new[] { typeof(GameObject).Assembly, game })
				foreach (Type t in a.GetTypes()) types[t.Name] = t;
		if (!types.TryGetValue(name.Trim(), out type)) throw new ArgumentException("No type " + name);
		return type;
	}

	static string[] Split(string text) { return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); }
}
