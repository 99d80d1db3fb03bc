using System;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Range, default and display scaling of a numeric parameter, read by editors.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class NumberAttribute : Attribute
	{
		/// <summary>
		/// What stays fixed when the value is scaled; written as a number so that 0.0 also reads as None.
		/// </summary>
		public static class InvariantType
		{
			public const double None = 0.0;
		}

		public enum NumericCategory
		{
			None,
			Linear,
			Angle
		}

		public NumberAttribute(double minimum, double maximum, double defaultValue)
			: this(minimum, maximum, defaultValue, InvariantType.None, 1.0)
		{
		}

		public NumberAttribute(double minimum, double maximum, double defaultValue, double invariant, double displayScaler)
			: this(minimum, maximum, defaultValue, invariant, displayScaler, NumericCategory.None)
		{
		}

		public NumberAttribute(double minimum, double maximum, double defaultValue, double invariant, double displayScaler, NumericCategory category)
		{
			Minimum = minimum;
			Maximum = maximum;
			DefaultValue = defaultValue;
			Invariant = invariant;
			DisplayScaler = displayScaler;
			Category = category;
		}

		public double Minimum { get; private set; }
		public double Maximum { get; private set; }
		public double DefaultValue { get; private set; }
		public double Invariant { get; private set; }
		public NumericCategory Category { get; private set; }
		public double DisplayScaler { get; set; }
		public double Quantum { get; set; }
		public int DecimalDigits { get; set; }
	}

	/// <summary>
	/// Display name key (looked up in the display strings) and order of a parameter or enum value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class DisplayAttribute : Attribute
	{
		public DisplayAttribute(string nameKey, int order = 0)
		{
			NameKey = nameKey;
			Order = order;
		}

		public string NameKey { get; private set; }
		public int Order { get; private set; }
		public string Category { get; set; }
		public string Tags { get; set; }
	}

	/// <summary>
	/// Marks a parameter whose change replaces other parameters of the same object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PeerModifierAttribute : Attribute
	{
	}
}
