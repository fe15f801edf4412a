/*
 * Gives an entity four attributes, health, energy, rest and stamina, indexed by AttributeType. It
 * advances them by real elapsed time whenever AttributeManager calls DoTick, which starts once
 * RegisterSystem has been called. Changes made through the setters apply only where this side owns
 * the entity's networked object, while reads are never restricted. The values can be written to a
 * fixed-size byte array and later copied back into an existing system through Deserialize and
 * SetAttributeFromArray.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace jalbevik.creatures.entity
{
	public class AttributeSystem : MonoBehaviour
	{
    	public enum AttributeType
    	{
			/// <summary>
			/// None is -1 and cannot be used as an array index; the other values are the array
			/// positions 0 to 3.
			/// </summary>
			None = -1,
        	Health,
			Energy,
        	Rest,
        	Stamina,
		}

    	private IEntity ownerEntity;

    	private System.Collections.IEnumerator UpdateLoop;

    	public float lastTick;

		[SerializeField]
    	public Attribute[] attributes;

    	/// <summary>
    	/// With no networked object this is false, so on such entities every guarded setter quietly
    	/// does nothing.
    	/// </summary>
    	private bool IsOwner { get { return ownerEntity.NetworkedObject != null && ownerEntity.NetworkedObject.IsOwner; } }

    	void Awake()
    	{
        	Initialize();
    	}

    	public void Initialize()
    	{
        	ownerEntity = Entity.GetEntity(this.gameObject);

            // The recharge rates set here take effect only after SetRecharge turns recharging on.
            // For example, rest holds 900 and loses 0.9 per second, so it empties after 1000
            // seconds; at 3.6 per second it refills in 250 seconds.
            attributes = new Attribute[4];

            // Health
            attributes[(int)AttributeType.Health] = new Attribute(maxValue: 100.0f, minValue: 0.0f, decayPerSecond: 1.0f, rechargePerSecond: 1.0f);

			// Energy
			attributes[(int)AttributeType.Energy] = new Attribute(maxValue: 100.0f, minValue: 0.0f, decayPerSecond: 0.10f, rechargePerSecond: 0.0f);
            
			// Rest
			attributes[(int)AttributeType.Rest] = new Attribute(maxValue: 900.0f, minValue: 0.0f, decayPerSecond: 0.90f, rechargePerSecond: 3.6f);

			// Stamina
			attributes[(int)AttributeType.Stamina] = new Attribute(maxValue: 100.0f, minValue: 0.0f, decayPerSecond: 0.0f, rechargePerSecond: 10.0f);

			// Health doesn't diminish
			attributes[(int)AttributeType.Health].DiminishOn = false;
    	}

		public void RegisterSystem()
		{
			if(App.AttributeManager != null)
			{
				// AddSystem stamps lastTick, so the first DoTick measures time from the moment of
				// registration.
				App.AttributeManager.AddSystem(this);
			}
		}

    	public void StopLoop()
    	{
        	if (UpdateLoop != null)
        	{
            	// StopCoroutine needs the same enumerator that was started, which is why it is
            	// kept in UpdateLoop and cleared here.
            	StopCoroutine(UpdateLoop);
            	UpdateLoop = null;
        	}
    	}

		public void DoTick()
		{
			// The elapsed time is real time since the last tick, so the attributes drain at
			// per-second rates however often the manager reaches this system.
			float timePassed = Time.time - lastTick;
			// Covers Health through Stamina inclusive, indices 0 to 3. Drain and refill share the
			// same elapsed time, so rest with both turned on loses 1.8 and then gains 7.2 over 2
			// seconds.
			for(AttributeType statType = AttributeType.Health; statType < AttributeType.Stamina + 1; statType++)
			{	
				attributes[(int) statType].Diminish(timePassed);
				attributes[(int) statType].Recharge(timePassed);
			}
			lastTick = Time.time;
		}

    	/// <summary>
    	/// Main stats loop for all attributes that are meant to diminish over time,
    	/// update less frequently here, do not call it every frame.
    	/// </summary>
    	private System.Collections.IEnumerator Tick()
    	{
        	// Each pass uses the default elapsed time of one second, which matches the one-second
        	// wait below.
        	while (true)
        	{
				// loop through all stat types (except for none)
           		for (AttributeType statType = AttributeType.Health; statType < AttributeType.Stamina + 1; statType++)
            	{
                	attributes[(int)statType].Diminish();
					attributes[(int) statType].Recharge();
            	}

            	yield return new WaitForSeconds(1.0f);
        	}
    	}

    	public void Increase(AttributeType type, float value)
    	{
        	if (IsOwner)
            	attributes[(int) type].Increase(value);
    	}

    	public void Decrease(AttributeType type, float value)
    	{
        	if (IsOwner)
            	attributes[(int) type].Decrease(value);
    	}

    	public void SetValue(AttributeType type, float value)
    	{
        	if (IsOwner)
        	    attributes[(int) type].CurrentValue = value;
    	}

    	public float GetValue(AttributeType type)
    	{
        	return attributes[(int) type].CurrentValue;
    	}

    	public void SetDecayPerSecond(AttributeType type, float value)
    	{
        	if (IsOwner)
            	attributes[(int) type].DecayPerSecond = value;
    	}

    	public float GetDecayPerSecond(AttributeType type)
    	{
        	return attributes[(int) type].DecayPerSecond;
    	}

    	public float GetNormalizedValue(AttributeType type)
    	{
        	return attributes[(int) type].NormalizedValue();
    	}

    	public Attribute GetAttribute(AttributeType type)
    	{
        	return attributes[(int) type];
    	}

    	public void SetDiminish(AttributeType type, bool value)
    	{
        	if (IsOwner)
            	attributes[(int) type].DiminishOn = value;
    	}

    	public void SetRecharge(AttributeType type, bool value)
    	{
        	if (IsOwner)
            	attributes[(int) type].RechargeOn = value;
    	}

		public void SetRechargePerSecond(AttributeType type, float value)
		{
			if (IsOwner)
				attributes[(int) type].RechargePerSecond = value;
		}

		public void SetMaxValue(AttributeType type, float value)
		{
			if (IsOwner)
				attributes[(int) type].MaxValue = value;
		}

    	public float GetMaxValue(AttributeType type)
    	{
        	return attributes[(int) type].MaxValue;
    	}

		public void SetMinValue(AttributeType type, float value)
		{
			if (IsOwner)
				attributes[(int) type].MinValue = value;
		}

		public float GetMinValue(AttributeType type)
		{
			return attributes[(int) type].MinValue;
		}

    	public void Reset(AttributeType type)
    	{
        	if (IsOwner)
            	attributes[(int) type].Reset();
    	}

    	public void SetAttributeFromArray(Attribute[] attributes)
    	{
        	// Values are copied into the existing Attribute objects rather than replacing them, so
        	// AttributeChanged subscribers stay attached. The source array must have at least as
        	// many entries as this one.
        	for (int i = 0; i < this.attributes.Length; i++)
        	{
            	// The bounds are set before the current value so that the value is clamped to the
            	// loaded range; DiminishOn and RechargeOn keep their current state.
            	this.attributes[i].MaxValue = attributes[i].MaxValue;
            	this.attributes[i].MinValue = attributes[i].MinValue;
            	this.attributes[i].CurrentValue = attributes[i].CurrentValue;
            	this.attributes[i].RechargePerSecond = attributes[i].RechargePerSecond;
            	this.attributes[i].DecayPerSecond = attributes[i].DecayPerSecond;
        	}
    	}

		public static void WriteData(AttributeSystem attributeSystem, BinaryWriter writer)
		{
			foreach (Attribute attribute in attributeSystem.attributes)
			{
				Attribute.WriteData(attribute, writer);
			}
		}

		public static List<Attribute> ReadData(BinaryReader reader)
		{
			// Fixed at four to match the array that Initialize builds, and the reader must start
			// where WriteData began.
			int numAttributes = 4;
			List<Attribute> attributesRead = new List<Attribute>();

			for (int i = 0; i < numAttributes; i++)
			{
				attributesRead.Add(Attribute.ReadData(reader));
			}

			return attributesRead;
		}

		public static byte[] Serialize(AttributeSystem attributeSystem)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			WriteData(attributeSystem, writer);

			// Four attributes at 20 bytes each give an 80-byte array.
			return stream.ToArray();
		}
		
		public static Attribute[] Deserialize(byte[] data)
		{
			MemoryStream stream = new MemoryStream(data);
			BinaryReader reader = new BinaryReader(stream);
			
			// Returns new Attribute objects that belong to no system; SetAttributeFromArray
			// applies them to one.
			return ReadData(reader).ToArray();
		}
	}
}
