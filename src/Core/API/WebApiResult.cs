/*
 * Models API responses as a generic base that holds a numeric status code, a typed value and two
 * message blocks, one for the user and one for technical detail. Each subclass sets Code in its
 * constructor from an HttpStatusCode, and the error variants also fill the technical title and
 * message. The value setter is protected, so only subclasses such as OK<T> can assign it.
 */
using System;
using System.Net;

namespace Veldabex.Core.API
{
	public abstract class WebAPIResult<T>
	{
		private T _value;
		
		#region Constructor
		protected WebAPIResult()
		{
		}
		#endregion
		public int Code { get; set; }
		
		public T Value
		{
			get { return this._value; }
			protected set { this._value = value; }
		}
		
		public Result User
		{
			get { return this._user; }
		}
		
		public Result Technical
		{
			get { return this._technical; }
		}
		
		/// <summary>
		/// Both Result blocks exist as soon as the object is built and are exposed through getters
		/// only, so callers set their fields rather than replace them.
		/// </summary>
		private Result _user = new Result();
		
		private Result _technical = new Result();
		
		public class Result
		{
			public string Message { get; set; }
			
			public string Title { get; set; }
			
			public bool NeedsConfirmation { get; set; }
		}
	}
	

	public class NotAuthorized : WebAPIResult<string>
	{
		#region Constructor
		public NotAuthorized()
		{
			// GetHashCode on an int-based enum returns its underlying value, so Code here becomes
			// 401; OK gives 200, NotImplemented 501, and Failure 406.
			this.Code = HttpStatusCode.Unauthorized.GetHashCode();
			this.Technical.Title = "Invalid authentification";
			this.Technical.Message = "The given credentials/claims couldn't be used to identify the given user for this request.";
		}		
		#endregion
	}

	public class NotImplemented : WebAPIResult<string>
	{
		#region Constructor
		public NotImplemented()
		{
			this.Code = HttpStatusCode.NotImplemented.GetHashCode();
			this.Technical.Title = "Not Implemented";
			this.Technical.Message = "The requested method/action is not implemented by the Veldabex API.";

		}
		#endregion
	}

	/// <summary>
	/// Returned if the process was successfully
	/// </summary>
	public class OK<T> : WebAPIResult<T>
	{
		#region Constructor
		public OK()
		{
			this.Code = HttpStatusCode.OK.GetHashCode();
		}

		public OK(T value)
			: this()
		{
			this.Value = value;
		}
		#endregion
	}

	/// <summary>
	/// Returned if an action failed because of a business rules validation.
	/// (Check messages for key values!)
	/// </summary>
	public class Failure<T> : WebAPIResult<T>
	{
		#region Constructor
		public Failure()
		{
			this.Code = HttpStatusCode.NotAcceptable.GetHashCode();
		}
		#endregion
	}

	/// <summary>
	/// Returned if an action failed an expectation. 
	/// (Check logs for additional information!)
	/// </summary>
	public class APIException : WebAPIResult<string>
	{
		#region Constructor
		/// <summary>
		/// Takes only the exception's message and fixes the status at NotAcceptable (406); any
		/// other status has to go through the two-argument constructor.
		/// </summary>
		public APIException(Exception ex):this(ex.Message.ToString(), HttpStatusCode.NotAcceptable)
		{
		}

		public APIException(String message, HttpStatusCode code)
		{
			this.Code = code.GetHashCode();
			this.Technical.Title = "Veldabex Exception";
			this.Technical.Message = message;
		}
		#endregion
	}
}
