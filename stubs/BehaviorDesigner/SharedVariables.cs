// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime): SharedVariable and the
// Shared* value types the tasks use. A tree's named variables are instances that tasks' fields share by reference.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	[Serializable]
	public abstract class SharedVariable
	{
		/// <summary>
		/// Only the name is stored here. Behavior Designer's SharedVariable also carries flags such
		/// as IsShared and IsGlobal, which this stub does not have.
		/// </summary>
		[SerializeField]
		private string mName;
		public string Name { get { return mName; } set { mName = value; } }

		public abstract object GetValue();
		public abstract void SetValue(object value);
	}

	[Serializable]
	public abstract class SharedVariable<T> : SharedVariable
	{
		[SerializeField]
		protected T mValue;
		public T Value { get { return mValue; } set { mValue = value; } }

		public override object GetValue() { return mValue; }
		public override void SetValue(object value) { mValue = (T)value; }
		public override string ToString() { return mValue == null ? "null" : mValue.ToString(); }
	}

	[Serializable]
	public class SharedFloat : SharedVariable<float>
	{
		public static implicit operator SharedFloat(float value) { return new SharedFloat { mValue = value }; }
	}

	[Serializable]
	public class SharedInt : SharedVariable<int>
	{
		public static implicit operator SharedInt(int value) { return new SharedInt { mValue = value }; }
	}

	[Serializable]
	public class SharedBool : SharedVariable<bool>
	{
		public static implicit operator SharedBool(bool value) { return new SharedBool { mValue = value }; }
	}

	[Serializable]
	public class SharedVector3 : SharedVariable<Vector3>
	{
		public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { mValue = value }; }
	}

	[Serializable]
	public class SharedGameObject : SharedVariable<GameObject>
	{
		public static implicit operator SharedGameObject(GameObject value) { return new SharedGameObject { mValue = value }; }
	}
}
