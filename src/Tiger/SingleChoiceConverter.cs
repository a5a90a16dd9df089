#region Using directives

using System;
using System.Globalization;
using System.ComponentModel;
using DRAVEVIO.PCM.Data;

#endregion


namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
	/// <summary>
	/// Converts a Single Choice property value to its description text.
	/// </summary>
	public class SingleChoiceConverter : TypeConverter
	{
		/// <summary>
		/// Determines if a Single Choice property can be converted to a specific target type.
		/// This override returns true if you're trying to convert a Single Choice property 
		/// to type string.
		/// </summary>
		/// <param name="context">format context</param>
		/// <param name="destinationType">target type that you want to convert to</param>
		/// <returns>true if destination type is a string or if the base class can convert 
		/// to the destination type</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// overriding string conversion only - default behavior otherwise 
			if (destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts the Single Choice property to a specific target value.  
		/// This override returns the name of the enumerated value if you request a string.
		/// </summary>
		/// <param name="context">same as ITypeDescriptorContext</param>
		/// <param name="culture">language engine</param>
		/// <param name="value">the value that you want to convert</param>
		/// <param name="destinationType">the type that you want to convert to</param>
		/// <returns>object</returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, 
			object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
                EnumeratedValue o = value as EnumeratedValue;
				if (o != null)
				{
					return o.Description;
				}
				
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
