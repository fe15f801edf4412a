// Stand-in for Behavior Designer's reflection tasks (BehaviorDesigner.Runtime.Tasks): a tree reads a field of a
// component, or calls a method of it that takes no parameters, and keeps the value in a shared variable. The component
// (type name, full or short) is looked up on the tree's object and its children. Failure when it or the member is missing.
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

	static class Reflect
	{
		internal static Component Find(GameObject go, string name)
		{
			foreach (Component c in go.GetComponentsInChildren<Component>())
				if (c != null && (c.GetType().FullName == name || c.GetType().Name == name)) return c;
			return null;
		}
	}
}
