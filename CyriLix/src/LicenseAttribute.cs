/*
 * A repeatable attribute requiring a named custom license property to compare with Value.
 * CheckAttribute parses the property text to the type of Value (int, bool or DateTime, otherwise
 * it stays a string) and applies Cond. It returns true on the first matching property. If no
 * property matches it throws CustomAttr, and a missing Attr or Value throws InvalidCustomAttr.
 */
using System;
using System.Globalization;

namespace CyriLix
{
	//*************************************************************
	
	[AttributeUsage(AttributeTargets.All, 
		AllowMultiple=true)]
	
	public class LicenseAttribute : Attribute
	{
		public Comparison Cond = Comparison.EQ;
		
		public string Attr;
		public object Value;
		internal bool CheckAttribute(MelnoBex lic)
		{
			if (Attr != null && Value != null)
			{
				Type t = Value.GetType();
				for (int i=0; i<lic.Custom.Count; i++)
				{
					CustomAttribute attr = lic.Custom[i];
					if (attr.Name == Attr)
					{
						string strValue = (string)attr.Value;
						object o1 = (object)strValue;
						if (strValue != "")
						{
							// Parse, cast and comparison errors are swallowed, so a bad value
							// counts as no match and the search continues.
							try
							{
								IComparable o2 = (IComparable)Value;
								if (t == typeof(int))
									o1 = int.Parse(strValue);
								else if (t == typeof(bool))
									o1 = bool.Parse(strValue);
								else if (t == typeof(DateTime))
									o1 = DateTime.Parse(strValue, null, DateTimeStyles.NoCurrentDateDefault);
								IComparable o3 = (IComparable)o1;

								switch (Cond)
								{
									case Comparison.EQ:
										// For a Value of any other type the property stays a
										// string, so EQ can hold only for a string Value.
										if (o1.Equals(Value))
											return true;
										break;
									case Comparison.NE:
										if (!o1.Equals(Value))
											return true;
										break;									
									case Comparison.LT:
										// The comparison reads Value against the property.
										// Example: LT with Value 5 passes for the property "7",
										// since 5.CompareTo(7) is below 0.
										if (o2.CompareTo(o3) < 0)
											return true;
										break;
									case Comparison.LE:
										if (o2.CompareTo(o3) <= 0)
											return true;
										break;
									case Comparison.GT:
										if (o2.CompareTo(o3) > 0)
											return true;
										break;
									case Comparison.GE:
										if (o2.CompareTo(o3) >= 0)
											return true;
										break;
								}
							}
							catch (Exception)
							{
							}
						}
					}
				}
				throw new LicenseException(LicenseValidator.ExceptionTypes.CustomAttr, string.Format(
					LicenseValidator.errCustom, Attr));
			}
			else
				throw new LicenseException(LicenseValidator.ExceptionTypes.InvalidCustomAttr, 
					LicenseValidator.errCustSet);
		}
	}
}
