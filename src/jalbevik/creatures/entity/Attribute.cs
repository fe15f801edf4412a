/*
 * Holds one stat that stays between MinValue and MaxValue, drains and refills over elapsed time,
 * and writes itself to and reads itself from a binary stream. Every change goes through the
 * CurrentValue setter, which clamps the value and raises AttributeChanged only when the stored
 * value actually changes.
 */
using UnityEngine;
using System;
using System.IO;

namespace jalbevik.creatures.entity
{
    [Serializable]
    public class Attribute
    {
        public Action<float, float> AttributeChanged;
        public bool DiminishOn = true;

        public Attribute(float maxValue, float minValue, float decayPerSecond, float rechargePerSecond)
        {
            MaxValue = maxValue;
            MinValue = minValue;
            CurrentValue = maxValue;
            RechargePerSecond = rechargePerSecond;
            DecayPerSecond = decayPerSecond;
        }

        /// <summary>
        /// The field is public so Unity serializes it; assigning it directly skips both the
        /// clamping and the change event.
        /// </summary>
        public float currentValue;
        public float CurrentValue
        {
            get { return currentValue; }
            set
            {
                if (currentValue == value)
                    return;

                float oldValue = currentValue;

                currentValue = value;
                if (currentValue < MinValue)
                    currentValue = MinValue;
                else if (currentValue > MaxValue)
                    currentValue = MaxValue;

                if (AttributeChanged != null && oldValue != currentValue)
                    AttributeChanged(currentValue, NormalizedValue());
            }
        }


        private float minValue;

        public float MinValue
        {
            get { return minValue; }
            // The current value is raised to the new minimum before the bound itself is stored, so
            // raising MinValue above the current value takes the value along with it.
            set
            {
                if (CurrentValue < value)
                    CurrentValue = value;
                minValue = value;
            }
        }

        private float maxValue;

        public float MaxValue
        {
            get { return maxValue; }
            set
            {
                if (CurrentValue > value)
                    CurrentValue = value;
                maxValue = value;
            }
        }

        public float DecayPerSecond;
        public float RechargePerSecond;
        /// <summary>
        /// RechargeOn defaults to false while DiminishOn defaults to true, so a new attribute
        /// decays but does not refill until recharging is turned on.
        /// </summary>
        public bool RechargeOn;

        public float NormalizedValue()
        {
            // The result is a fraction of the maximum, for example 450 of 900 gives 0.5; MinValue
            // is not subtracted first.
            return CurrentValue / MaxValue;
        }

        public void Reset()
        {
            CurrentValue = MaxValue;
        }

        public void Increase(float value)
        {
            if (value < 0)
                return;

            CurrentValue += value;
            if (CurrentValue > MaxValue)
                CurrentValue = MaxValue;
        }

        public void Decrease(float value)
        {
            if (value < 0)
                return;

            CurrentValue -= value;
            if (CurrentValue < MinValue)
                CurrentValue = MinValue;
        }

        /// <summary>
        /// The amount removed is the rate times the elapsed seconds: a DecayPerSecond of 0.9 over 2
        /// seconds removes 1.8.
        /// </summary>
        public void Diminish(float timeElapsed = 1.0f)
        {
            if (DiminishOn)
                Decrease(DecayPerSecond * timeElapsed);
        }

        public void Recharge(float timeElapsed = 1.0f)
        {
            if (RechargeOn)
                Increase(RechargePerSecond * timeElapsed);
        }

		/// <summary>
		/// Writes five 4-byte floats, 20 bytes in all, in the order that ReadData expects; the
		/// on/off flags are not stored.
		/// </summary>
		public static void WriteData(Attribute toWrite, BinaryWriter writer)
		{
			writer.Write(toWrite.CurrentValue);
			writer.Write(toWrite.MinValue);
			writer.Write(toWrite.MaxValue);
			writer.Write(toWrite.DecayPerSecond);
			writer.Write(toWrite.RechargePerSecond);
		}

		public static Attribute ReadData(BinaryReader reader)
		{
			float currentValue = reader.ReadSingle();
			float minValue = reader.ReadSingle();
			float maxValue = reader.ReadSingle();
			float decayPerSecond = reader.ReadSingle();
			float rechargePerSecond = reader.ReadSingle();

			Attribute newAttribute = new Attribute(maxValue, minValue, decayPerSecond, rechargePerSecond);
			// The value is assigned to the field so that it comes back exactly as saved, with no
			// clamping and no AttributeChanged event.
			newAttribute.currentValue = currentValue;

			return newAttribute;
		}
    }
}
