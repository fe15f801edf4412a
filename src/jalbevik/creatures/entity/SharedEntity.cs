/*
 * Behavior Designer shared variable holding one IEntity so behaviour tree tasks can share it;
 * ToString shows its game object's name or "null".
 */
using UnityEngine;
using System;

using BehaviorDesigner.Runtime;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.entity
{
	[Serializable]
	public class SharedEntity : SharedVariable
	{
		[SerializeField]
		private IEntity mValue;

		public IEntity Value { get { return this.mValue; } set { this.mValue = value; } }

		public override object GetValue()
		{
			return this.mValue;
		}

		public override void SetValue(object value)
		{
			this.mValue = (IEntity)value;
		}

		public override string ToString() { return (mValue != null) ? mValue.gameObject.name : "null"; }
	}
}
