// The start (host): what a game's component expects of its scene, read from its own code (IL): the
// components it takes with this.GetComponent<T>() or field.GetComponent<T>() (and .collider, .camera)
// and uses without a null check (a checked one is optional, so it is left out), and the fields it sets
// itself (made at run time, so a scene leaves them empty).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Host
{
	public static class Wiring
	{
		/// <summary>
		/// Every opcode keyed by its Value, so Decode can map raw IL bytes back to an OpCode;
		/// two-byte opcodes sit under their negative short value, as (short)0xFE01.
		/// </summary>
		static readonly Dictionary<short, OpCode> opcodes = new Dictionary<short, OpCode>();
		/// <summary>
		/// Per component type, the result of Expected; entries are never removed, so a type is
		/// scanned only on its first request.
		/// </summary>
		static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, Type>>> cache = new Dictionary<Type, List<KeyValuePair<FieldInfo, Type>>>();
		/// <summary>
		/// Filled by Scan as a side effect of Expected, under the same key; a type has no entry
		/// here until Expected has run for it.
		/// </summary>
		static readonly Dictionary<Type, HashSet<FieldInfo>> assigned = new Dictionary<Type, HashSet<FieldInfo>>();

		static Wiring()
		{
			foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				OpCode op = (OpCode)f.GetValue(null);
				opcodes[op.Value] = op;
			}
		}

		/// <summary>
		/// One decoded instruction: token holds a 1-, 2- or 4-byte operand (metadata token, local
		/// index, small constant or branch offset) and is 0 for no operand, 8-byte operands and
		/// switch.
		/// </summary>
		struct Instr
		{
			public OpCode op;
			public int token;
		}

		// (field, T) pairs: field null means the component's own object.
		public static List<KeyValuePair<FieldInfo, Type>> Expected(Type type)
		{
			List<KeyValuePair<FieldInfo, Type>> found;
			if (cache.TryGetValue(type, out found)) return found;
			found = new List<KeyValuePair<FieldInfo, Type>>();
			// Created before any Scan call, since Scan looks the set up by owner; the type's
			// methods and its nested types' methods all add to this one set.
			assigned[type] = new HashSet<FieldInfo>();
			var types = new List<Type> { type };
			// Only non-public nested types one level down are added, scanned with the component
			// type as owner so coroutine and lambda bodies count as its code; static methods,
			// constructors and inherited methods are never scanned.
			types.AddRange(type.GetNestedTypes(BindingFlags.NonPublic));
			foreach (Type t in types)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					Scan(type, m, found);
			return cache[type] = found;
		}

		// The fields of the type that its own code sets to a value (left to it: they are made at run time).
		public static HashSet<FieldInfo> Assigned(Type type)
		{
			// Expected fills assigned for the type, so it must run before the lookup; later calls
			// return from the cache.
			Expected(type);
			return assigned[type];
		}

		static void Scan(Type owner, MethodInfo method, List<KeyValuePair<FieldInfo, Type>> found)
		{
			MethodBody body = method.GetMethodBody();
			if (body == null) return;
			List<Instr> code = Decode(body.GetILAsByteArray());
			Module module = method.Module;
			HashSet<FieldInfo> set = assigned[owner];
			for (int i = 0; i < code.Count; i++)
			{
				// A store of anything but a literal null just before it marks the field as set by
				// the component itself.
				if (code[i].op == OpCodes.Stfld && i > 0 && code[i - 1].op != OpCodes.Ldnull)
				{
					FieldInfo f = Field(module, code[i].token);
					// Only fields declared on the owner or a base of it are kept, so fields of
					// nested closure or state-machine classes are left out.
					if (f != null && f.DeclaringType.IsAssignableFrom(owner)) set.Add(f);
				}
				if (code[i].op != OpCodes.Call && code[i].op != OpCodes.Callvirt) continue;
				MethodBase called = Resolve(module, code[i].token, method);
				if (called == null) continue;
				// GetComponent is matched by name and genericity alone, whatever type declares it;
				// the collider and camera getters must be Component's own.
				Type wanted = called.Name == "GetComponent" && called.IsGenericMethod ? called.GetGenericArguments()[0]
					: called.DeclaringType == typeof(Component) && called.Name == "get_collider" ? typeof(Collider)
					: called.DeclaringType == typeof(Component) && called.Name == "get_camera" ? typeof(Camera) : null;
				if (wanted == null) continue;
				// A wanted Collider is recorded as BoxCollider, a concrete type.
				if (wanted == typeof(Collider)) wanted = typeof(BoxCollider);
				// Non-component type arguments, abstract types, Transform and results tested for
				// null add no entry.
				if (!typeof(Component).IsAssignableFrom(wanted) || wanted.IsAbstract || wanted == typeof(Transform) || Checked(code, i, module, method)) continue;
				// Walks back over the receiver, ldarg.0 [ldfld <>4__this] [ldfld field]
				// [get_gameObject] call: in a coroutine, target.GetComponent<Rigidbody>() is
				// ldarg.0, ldfld <>4__this, ldfld target, callvirt, giving (target, Rigidbody).
				int j = i - 1;
				if (j >= 0 && IsCall(code[j], module, method, "get_gameObject")) j--;
				FieldInfo field = null;
				if (j >= 0 && code[j].op == OpCodes.Ldfld && (field = Field(module, code[j].token)) != null) j--;
				if (j >= 0 && code[j].op == OpCodes.Ldfld && IsThis(Field(module, code[j].token))) j--;
				// In a coroutine a bare GetComponent<T>() is ldarg.0, ldfld <>4__this, call; the
				// step before takes <>4__this as the field, and this turns it back into the
				// component's own object.
				if (IsThis(field)) field = null;
				// Receivers loaded from locals, arguments, statics or other calls never reach
				// ldarg.0 and are dropped.
				if (j < 0 || code[j].op != OpCodes.Ldarg_0) continue;
				// A field of the closure class itself, such as a captured local, is dropped here.
				if (field != null && !field.DeclaringType.IsAssignableFrom(owner)) continue;
				found.Add(new KeyValuePair<FieldInfo, Type>(field, wanted));
			}
		}

		// "this" of a coroutine or a lambda of the component.
		static bool IsThis(FieldInfo field)
		{
			// Matched by name: the compiler-generated field, such as <>4__this, holding the outer
			// instance.
			return field != null && field.Name.Contains("4__this");
		}

		static FieldInfo Field(Module module, int token)
		{
			// A token that does not resolve to a field gives null instead of throwing.
			try { return module.ResolveField(token); }
			catch (ArgumentException) { return null; }
		}

		// The result is tested for null: at once, or through the local it is stored in.
		static bool Checked(List<Instr> code, int i, Module module, MethodInfo method)
		{
			if (i + 1 >= code.Count) return false;
			if (IsNullTest(code, i + 1, module, method)) return true;
			int local = LocalIndex(code[i + 1], true);
			// this.x = GetComponent<T>() compiles to stfld right after the call, so later loads of
			// the same field token are followed.
			bool field = code[i + 1].op == OpCodes.Stfld;
			if (local < 0 && !field) return false;
			// The search covers the whole method, before the store as well as after, and any load
			// of the same local slot or field token counts; an ldnull two instructions before the
			// load counts too.
			for (int k = 0; k + 1 < code.Count; k++)
			{
				bool load = field ? code[k].op == OpCodes.Ldfld && code[k].token == code[i + 1].token : LocalIndex(code[k], false) == local;
				if (load && (IsNullTest(code, k + 1, module, method) || k >= 2 && code[k - 2].op == OpCodes.Ldnull)) return true;
			}
			return false;
		}

		static bool IsNullTest(List<Instr> code, int k, Module module, MethodInfo method)
		{
			OpCode op = code[k].op;
			// op_Implicit is matched by name, as UnityEngine.Object's bool conversion used by if
			// (c); dup also counts as a test.
			return op == OpCodes.Ldnull || op == OpCodes.Brtrue || op == OpCodes.Brtrue_S || op == OpCodes.Brfalse || op == OpCodes.Brfalse_S || op == OpCodes.Dup
				|| IsCall(code[k], module, method, "op_Implicit");
		}

		static int LocalIndex(Instr instr, bool store)
		{
			OpCode op = instr.op;
			if (store)
			{
				if (op == OpCodes.Stloc_0) return 0;
				if (op == OpCodes.Stloc_1) return 1;
				if (op == OpCodes.Stloc_2) return 2;
				if (op == OpCodes.Stloc_3) return 3;
				if (op == OpCodes.Stloc_S || op == OpCodes.Stloc) return instr.token;
				return -1;
			}
			if (op == OpCodes.Ldloc_0) return 0;
			if (op == OpCodes.Ldloc_1) return 1;
			if (op == OpCodes.Ldloc_2) return 2;
			if (op == OpCodes.Ldloc_3) return 3;
			if (op == OpCodes.Ldloc_S || op == OpCodes.Ldloc) return instr.token;
			return -1;
		}

		/// <summary>
		/// Compares only the method name, not its declaring type.
		/// </summary>
		static bool IsCall(Instr instr, Module module, MethodInfo method, string name)
		{
			if (instr.op != OpCodes.Call && instr.op != OpCodes.Callvirt) return false;
			MethodBase m = Resolve(module, instr.token, method);
			return m != null && m.Name == name;
		}

		static MethodBase Resolve(Module module, int token, MethodInfo method)
		{
			try
			{
				// Passing the caller's generic arguments lets tokens that use generic parameters
				// resolve; a failed resolve gives null.
				Type[] typeArgs = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
				Type[] methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
				return module.ResolveMethod(token, typeArgs, methodArgs);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		static List<Instr> Decode(byte[] il)
		{
			var list = new List<Instr>();
			for (int p = 0; p < il.Length; )
			{
				short value = il[p++];
				// 0xFE prefixes two-byte opcodes; the second byte completes the key, so bytes FE
				// 01 give 0xFE01.
				if (value == 0xFE) value = (short)(0xFE00 | il[p++]);
				// A byte with no OpCode throws KeyNotFoundException.
				OpCode op = opcodes[value];
				int size;
				switch (op.OperandType)
				{
					case OperandType.InlineNone: size = 0; break;
					case OperandType.ShortInlineBrTarget:
					case OperandType.ShortInlineI:
					case OperandType.ShortInlineVar: size = 1; break;
					case OperandType.InlineVar: size = 2; break;
					case OperandType.InlineI8:
					case OperandType.InlineR: size = 8; break;
					// A switch operand is its target count n then n 4-byte offsets: n = 3 gives 16
					// bytes.
					case OperandType.InlineSwitch: size = 4 + 4 * BitConverter.ToInt32(il, p); break;
					default: size = 4; break;
				}
				// One-byte operands are read unsigned; 8-byte and switch operands leave the token
				// at 0.
				int token = size == 4 ? BitConverter.ToInt32(il, p) : size == 1 ? il[p] : size == 2 ? BitConverter.ToInt16(il, p) : 0;
				list.Add(new Instr { op = op, token = token });
				p += size;
			}
			return list;
		}
	}
}
