/*
 * Behavior Designer shared variable holding a list of IEntity for behaviour tree tasks; SetValue
 * casts to that list type, and ToString gives the list's own string, not its contents.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using BehaviorDesigner.Runtime;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.entity
{
	[Serializable]
	public class SharedEntityList : SharedVariable
	{
		[SerializeField]
		private List<IEntity> mValue;

		public List<IEntity> Value { get { return this.mValue; } set { this.mValue = value; } }

		public override object GetValue()
		{
			return this.mValue;
		}

		public override void SetValue(object value)
		{
			this.mValue = (List<IEntity>)value;
		}

		public override string ToString() { return (mValue != null) ? mValue.ToString() : "null"; }
	}
}
