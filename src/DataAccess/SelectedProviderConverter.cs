using System;
using System.ComponentModel;

namespace Veldabex.DataAccess
{
	/// <summary>
	/// Imits that the only values valie for the encrypted service provider are those avialable in the enum.
	/// </summary>
	class SelectedProviderConverter : TypeConverter 
	{ 
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{ 
			return true; 
		} 

		/// <summary>
		/// Exclusive, so the designer offers only these names, which are the ones the
		/// KryptoServiceProvider setter recognises.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{ 
			return true; 
		} 

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{ 
			return defaultsymprov; 
		} 

		private static StandardValuesCollection defaultsymprov = new StandardValuesCollection(new String[] 
																	  { "DES", 
																	  "RC2", 
																	  "Rijndael", 
																	  "TripleDES" }); 
	} 
    }
