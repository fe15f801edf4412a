// Stand-in for Behavior Designer's reflection tasks (BehaviorDesigner.Runtime.Tasks): a tree reads a field of a
// component, or calls a method of it that takes no parameters, and keeps the value in a shared variable, or compares a
// field's or property's value with a shared variable (success when equal; an enum equals the number of its value). The
// component (type name, full or short) is looked up on the tree's object and its children, or on targetGameObject's
// when the compare tasks are given one (a GameObject, or a component or entity standing for its object). Failure when
// that object, the component or the member is missing.
using System;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public class GetFieldValue : Action
	{
		public string componentName, fieldName;
		public SharedVariable fieldValue;

		public override TaskStatus OnUpdate()
		{
			Component c = Reflect.Find(gameObject, componentName);
			FieldInfo f = c == null ? null : c.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f == null) return TaskStatus.Failure;
			fieldValue.SetValue(f.GetValue(c));
			return TaskStatus.Success;
		}
	}

	public class InvokeMethod : Action
	{
		public string componentName, methodName;
		public SharedVariable storeResult;

		public override TaskStatus OnUpdate()
		{
			Component c = Reflect.Find(gameObject, componentName);
			MethodInfo m = c == null ? null : c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return TaskStatus.Failure;
			object result = m.Invoke(c, null);
			if (storeResult != null) storeResult.SetValue(result);
			return TaskStatus.Success;
		}
	}

	public abstract class CompareMemberValue : Conditional
	{
		public SharedVariable targetGameObject;
		public string componentName;
		public SharedVariable compareValue;

		protected abstract MemberInfo Member(Type type);

		public override TaskStatus OnUpdate()
		{
			Component c = Reflect.Find(Reflect.Target(targetGameObject, gameObject), componentName);
			MemberInfo m = c == null ? null : Member(c.GetType());
			if (m == null) return TaskStatus.Failure;
			object value = m is FieldInfo ? ((FieldInfo)m).GetValue(c) : ((PropertyInfo)m).GetValue(c);
			return Reflect.Same(value, compareValue) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}

	public class CompareFieldValue : CompareMemberValue
	{
		public string fieldName;
		protected override MemberInfo Member(Type type) { return type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
	}

	public class ComparePropertyValue : CompareMemberValue
	{
		public string propertyName;
		protected override MemberInfo Member(Type type) { return type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
	}

	static class Reflect
	{
		internal static GameObject Target(SharedVariable target, GameObject own)
		{
			if (target == null) return own;
			object o = target.GetValue();
			Component c = o as Component;
			return o is GameObject ? (GameObject)o : c != null ? c.gameObject : null;
		}

		internal static bool Same(object value, SharedVariable compare)
		{
			object other = compare == null ? null : compare.GetValue();
			if (value is Enum && other != null && !(other is Enum)) return Convert.ToInt64(value) == Convert.ToInt64(other);
			return Equals(value, other);
		}

		internal static Component Find(GameObject go, string name)
		{
			if (go == null) return null;
			foreach (Component c in go.GetComponentsInChildren<Component>())
				if (c != null && (c.GetType().FullName == name || c.GetType().Name == name)) return c;
			return null;
		}
	}
}
