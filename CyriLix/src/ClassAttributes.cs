/*
 * Attributes that limit a licensed class or method to certain license levels and to trial or full
 * mode. CheckAttributes throws a LicenseException when the license does not match and returns true
 * otherwise.
 */
using System;

namespace CyriLix
{
	public class LicensedClassAttributeBase : Attribute
	{
		int[] level;
		bool bLevelSet;
		bool trial;
		bool bTrialSet;

		public int[] Level
		{
			get {return level;}
			// The array is sorted in place because CheckAttributes finds the license level with a
			// binary search, which needs sorted input.
			set{level = value; Array.Sort(level); bLevelSet = true;}
		}

		public bool Trial
		{
			get{return trial;}
			set{trial = value; bTrialSet = true;}
		}

		public LicensedClassAttributeBase()
		{
			bLevelSet = false;
			bTrialSet = false;
		}
		
		internal bool CheckAttributes(MelnoBex lic)
		{
			// Properties that were never set are skipped. Example: Level = {3,1} is stored as
			// {1,3}, so license level 2 fails and level 3 passes.
			if (bLevelSet && (Array.BinarySearch(level, lic.Level) < 0))
			{
				throw new LicenseException(LicenseValidator.ExceptionTypes.Level, 
					LicenseValidator.errLevel);
			}
			if (bTrialSet && lic.Trial != trial)
			{
				throw new LicenseException(LicenseValidator.ExceptionTypes.Trial, 
					LicenseValidator.errTrial);
			}
			return (true);
		}
	}
	
	[AttributeUsage (AttributeTargets.All)]
	public class LicensedClassAttribute : LicensedClassAttributeBase
	{
		public LicensedClassAttribute(Type classType)
		{
		}
	}
	
	[AttributeUsage (AttributeTargets.All)]
	public class LicensedMethodAttribute : LicensedClassAttributeBase
	{
		public LicensedMethodAttribute(Type classType)
		{
		}
	}
}
