/*
 * Carries import errors. The two-string constructor appends the location in quotes, so "Bad." and
 * "x.xml" give Bad. Location:"x.xml". The third constructor wraps a cause.
 */
using System;

namespace Veldabex.Ims.Import
{
	/// <summary>
	/// Exceptions thrown by ImsImport.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ExceptionImport : Exception
	{
		public ExceptionImport( string sMessage ): base( sMessage )
		{
		}

		public ExceptionImport( string sMessage, string sLocation ): base( sMessage + " Location:\"" + sLocation + "\"" )
		{
		}

		public ExceptionImport( Exception rInnerException, string sMessage ): base( sMessage, rInnerException )
		{
		}

	}
}
