/*
 * Wraps a remote conferencing service's SOAP API behind IVirtualClassRoomAPI, covering users,
 * groups, bookings, folders, session codes, uploads and recordings. Each call follows one path.
 * LoadRequestXml reads an embedded template and fills its security header, and the caller fills
 * its own $name$ slots. DoRequest then posts the text to NetucateAPIUrl, and CheckResponse maps a
 * SOAP fault to _lastError and _lastErrorCode. Those two fields are per-instance state that every
 * request resets, so LastError must be read before the next call. Some methods chain several
 * requests, and SyncUsers runs as a long-term operation that copies local users across.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using WELRODOR.Utils;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Veldabex.BizObjects.VirtualClassRoom
{
	/// <summary>
	/// Vitero API class.
	/// </summary>
	[Serializable]
	internal partial class ViteroAPI : VeldabexLongTermOperationBase, IVirtualClassRoomAPI
	{

		/// <summary>
		/// Shared by all instances. Failed requests are written here with the SOAP body and the
		/// full request, with password elements masked.
		/// </summary>
		static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ViteroAPI));

		#region internal data

		/// <summary>
		/// 0 means no error. CheckResponse uses -1 and 1 for its two authentication fault cases. 2
		/// marks an unknown error or a parse failure, and 3 an internal transport error. Any other
		/// value is a code the server returned in the fault's errorCode element.
		/// </summary>
		private int _lastErrorCode;
		/// <summary>
		/// Paired with _lastErrorCode. DoRequest and DoRequestMTOM reset both to empty and 0 before
		/// each call, so the text only ever describes the most recent request.
		/// </summary>
		private string _lastError = string.Empty;
		/// <summary>
		/// Milliseconds assigned to each WebRequest.Timeout, so 300000 lets a single call wait up
		/// to five minutes.
		/// </summary>
		private int _requestTimeout = 300000;

		/// <summary>
		/// Server error codes mapped to readable descriptions. The constructor fills it, and
		/// CheckResponse and AddUser read it. A code that is not listed gives an empty description.
		/// </summary>
		private Hashtable errorCodes = new Hashtable();

		// XML namespaces
		private XNamespace nsUser = "http://www.vitero.de/schema/user";
		/// <summary>
		/// Each namespace qualifies the elements of one kind of reply. A lookup with the wrong
		/// namespace finds nothing, which is why user ids are searched under nsUser and booking ids
		/// under nsBooking.
		/// </summary>
		private XNamespace nsGroup = "http://www.vitero.de/schema/group";
		private XNamespace nsBooking = "http://www.vitero.de/schema/booking";
		private XNamespace nsCms = "http://www.vitero.de/schema/cms";
		private XNamespace nsSessionCodeList = "http://www.vitero.de/schema/sessioncode";
		private XNamespace nsLicence = "http://www.vitero.de/schema/licence";
		/// <summary>
		/// Used only for the nodeid element in the upload reply that UploadFile parses.
		/// </summary>
		private XNamespace nsMtom = "http://www.vitero.de/schema/mtom";

		private const string MOREPARAMETERS = "<moreParameters />";
		#endregion

		#region constructors/destructors
		/// <summary>
		/// Passes a null AppUser to the full constructor. The base class receives both values and
		/// provides _mandator, whose settings supply the endpoint, credentials and customer id for
		/// every request.
		/// </summary>
		internal ViteroAPI(Mandator mandator)
			: this(mandator, null)
		{ }

		internal ViteroAPI(Mandator mandator, AppUser appUser)
			: base(mandator, appUser)
		{
			// A code missing from this table still reaches _lastErrorCode from a fault, only with
			// an empty description.
			this.errorCodes[2] = "unknown error";
			this.errorCodes[3] = "internal error";
			this.errorCodes[4] = "insufficient rights";
			this.errorCodes[51] = "another user with this name already exists";
			this.errorCodes[52] = "another user with this Email already exists";
			this.errorCodes[53] = "the user doesn´t exist in the system";
			this.errorCodes[54] = "a user must be attached to at least one customer";
			this.errorCodes[101] = "the customer doesn´t exist in the system";
			this.errorCodes[102] = "the shortname of a new customer already exists";
			this.errorCodes[103] = "the user is not attached to the customer";
			this.errorCodes[151] = "the group doesn´t exist in the system";
			this.errorCodes[152] = "the name and customer of a new group already exists";
			this.errorCodes[153] = "the relationship between the user and the group doesn´t exist";
			this.errorCodes[206] = "invalid configuration";
			this.errorCodes[302] = "invalid list-index";
			this.errorCodes[303] = "the value of an attribute is not valid";
			this.errorCodes[304] = "invalid time zone";
			this.errorCodes[305] = "invalid locale";
			this.errorCodes[306] = "no monitoring module";
			this.errorCodes[307] = "no admin pro module";
			this.errorCodes[308] = "recording does not exist";
			this.errorCodes[309] = "no webservice module available";
			this.errorCodes[310] = "no event management module available";
			this.errorCodes[311] = "no phone module";
			this.errorCodes[451] = "filesize exceeded";
			this.errorCodes[452] = "filetype not allowed";
			this.errorCodes[501] = "booking collision";
			this.errorCodes[502] = "invalid module selection that is not licenced or not available at this time";
			this.errorCodes[505] = "booking in the past";
			this.errorCodes[506] = "booking does not exist";
			this.errorCodes[508] = "No rooms available";
			this.errorCodes[601] = "node not found";
			this.errorCodes[607] = "treenode locked";
			this.errorCodes[609] = "cannot manipulate root folder";
			this.errorCodes[703] = "customer expired";
			this.errorCodes[704] = "available quota exhausted";
			this.errorCodes[706] = "quota not yet valid (706)";
			this.errorCodes[1001] =
				"session code does not exist";

			// TLS1.2 is set here for using public virtual class room platforms
			// If private Virtual Class Room is required then TLS1.2 setting will
			// have to be configured in the configuration parameters of the agreed platform
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #endregion constructors/destructors

        #region user messages
		/// <summary>
		/// Load Soap request from resource file (xml)
		/// </summary>
		/// <param name="name">Name of the resource (file)</param>
		/// <returns></returns>
		private StringBuilder LoadRequestXml(String name)
		{
			// Templates are embedded resources named '<assembly name>.Netucate.Resources.<name>',
			// so 'AddUserVitero.xml' must be built into this assembly under that path. For an
			// unknown name GetManifestResourceStream returns null, and the StreamReader
			// constructor then throws.
			Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			string assemblyName = a.GetName().Name;

			StreamReader reader = new StreamReader(a.GetManifestResourceStream(assemblyName + ".Netucate.Resources." + name));
			StringBuilder xml = new StringBuilder(reader.ReadToEnd());
			reader.Close();

			// this is crazy, but the GetUTCTime function is not kept with
			// timezone information and simply adds a Z. so we have to
			// manipulate the time to show UTC without new information
			DateTime time = DateTime.Now;
			DateTime utcTime = time.ToUniversalTime();
			// Converting to UTC first makes the literal Z suffix true. The text has the form
			// 'yyyy-MM-ddTHH:mm:ss.fffZ' with milliseconds, e.g. ending in '13:05:09.123Z'.
			string created = utcTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

			// replace first registry name/password (defined in web.config / amin access)
			xml.Replace("$registrarName$", EscapeXml(_mandator.NetucateRegistrarName));
			// StringBuilder.Replace changes every occurrence, so a slot may appear several times
			// in a template. The credentials are XML-escaped because they are inserted into
			// element text.
			xml.Replace("$registrarPassword$", EscapeXml(_mandator.NetucateRegistrarPassword));
			xml.Replace("$created$", created);

			// create nonce
			Encoding encoding = Encoding.UTF8;
			Guid nonceGuid = Guid.NewGuid();
			// A GUID string is 36 characters. Its 36 UTF-8 bytes encode to exactly 48 Base64
			// characters without padding, giving a new nonce for each request.
			string nonce = Convert.ToBase64String(encoding.GetBytes(nonceGuid.ToString()));

			xml.Replace("$nonce$", nonce);

			// Callers fill their own slots on the returned builder and then pass ToString() to
			// DoRequest.
			return xml;
		}

		/// <summary>
		/// Load Soap request from resource file (txt)
		/// </summary>
		/// <param name="name">Name of the resource (file)</param>
		/// <returns></returns>
		private StringBuilder LoadRequestTxt(String name)
		{
			// Uses the same resource lookup as LoadRequestXml but fills no header slots, so the
			// text is returned exactly as stored.
			Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			string assemblyName = a.GetName().Name;

			StreamReader reader =
				new StreamReader(a.GetManifestResourceStream(assemblyName + ".Netucate.Resources." + name));
			StringBuilder tt = new StringBuilder(reader.ReadToEnd());
			reader.Close();

			return tt;

		}

		/// <summary>
		/// Returns true only when the reply contains no SOAP Fault element and could be inspected
		/// without an exception. Every false path records an error first, except the null one.
		/// </summary>
		private bool CheckResponse(XDocument response)
		{
			// A null document means DoRequest already failed and set the error fields, so they are
			// left unchanged here.
			if (response == null) return false;

			int lastErrorCode = 0;

			try
			{
				// Only the Fault element is searched with the SOAP envelope namespace. The
				// faultstring, detail, errorCode and request elements are searched without a
				// namespace.
				XNamespace nsWsSoap = "http://schemas.xmlsoap.org/soap/envelope/";

				XElement fault = response.Root.Descendants(nsWsSoap + "Fault").FirstOrDefault();
				if (fault != null)
				{
					string faultString = (fault.Descendants("faultstring").FirstOrDefault() != null ?
							fault.Descendants("faultstring").FirstOrDefault().Value : string.Empty);

					// The branches are tried in order: an authentication fault (-1), the text
					// 'validation error' (1), then 'an error occured' carrying a server code. Any
					// other text, or no text at all, falls through to code 2.
					if (!string.IsNullOrEmpty(faultString))
					{
						// check for WSSoapFaultException and Authentication error
						if (faultString.Contains("WssSoapFaultException") && faultString.Contains("Authentication"))
						{
							lastErrorCode = -1;
							return SetLastError("Authentication error: " + faultString, lastErrorCode);
						}
						else if (faultString.ToLower().Equals("validation error"))
						{
							// Case when it is not possible to get the Vitero server generate an
							// authentication error -> 401 HTTP error, all fault information generic

							lastErrorCode = 1; // It is not posible to get a status code from the Vitero server in this case
							// Takes the text of the first element below detail, or an empty string
							// when detail has no children.
							string details = fault.Descendants("detail").Descendants().FirstOrDefault() != null ?
									fault.Descendants("detail").Descendants().FirstOrDefault().Value : string.Empty;

							return SetLastError("Authentication error: " + details, lastErrorCode);
						}
						else if (faultString.ToLower().Contains("an error occured"))
						{
							// Case when the Vitero server returns detailed information about a validation error
							// Case when the credentias provided for authentication are correct

							lastErrorCode = fault.Descendants("errorCode").FirstOrDefault() != null ?
								int.Parse(fault.Descendants("errorCode").FirstOrDefault().Value) : 2;

							// Example: errorCode 501 yields 'booking collision', so the message
							// reads 'Request error: <request>. booking collision' and
							// _lastErrorCode is 501. A missing errorCode gives 2, described as
							// 'unknown error'. A non-numeric errorCode makes int.Parse throw, and
							// the catch below records code 2.
							string description = errorCodes.ContainsKey(lastErrorCode) ?
								errorCodes[lastErrorCode].ToString() : string.Empty;

							string request = (fault.Descendants("request").FirstOrDefault() != null ?
							fault.Descendants("request").FirstOrDefault().Value : string.Empty);

							string message = string.Format("Request error: {0}. {1}", request, description);
							log.Error(message);

							return SetLastError(message, lastErrorCode);
						}
					}

					// Reached for a fault whose text matches none of the branches. SetLastError
					// always returns false, and the explicit return keeps the flow away from the
					// final comparison.
					lastErrorCode = 2;
					SetLastError(string.Format("Unknown error: {0}",
						(!string.IsNullOrEmpty(faultString) ? faultString : "No fault string returned")), lastErrorCode);

					return false;
				}
			}
			catch (Exception e)
			{
				// Any exception while reading the fault, such as a missing Root, is recorded as
				// code 2. The assignment inside the call also sets the local, so the final
				// comparison returns false.
				SetLastError("Ecxeption parsing response: " + e.ToString(), lastErrorCode = 2);
			}

			// Only a document without a Fault keeps lastErrorCode at 0 and returns true.
			return (lastErrorCode == 0);
		}

		/// <summary>
		/// Posts a complete SOAP envelope and returns the parsed reply, or null with _lastError and
		/// _lastErrorCode set. The body slice below runs before the try block, so a request without
		/// a SOAP-ENV:Body element throws to the caller. With withMultipart set, the reply is read
		/// as text and only the SOAP envelope is cut out of it.
		/// </summary>
		private XDocument DoRequest(string xmlRequest, bool withMultipart = false)
		{
			// SOAP body content for error logging
			int bodyStart = xmlRequest.IndexOf("<SOAP-ENV:Body");
			int bodyEnd = xmlRequest.IndexOf("</SOAP-ENV:Body>") + "</SOAP-ENV:Body>".Length;
			// The slice covers only the Body element, so the first failure log line leaves out the
			// header that LoadRequestXml filled.
			string logXml = xmlRequest.Substring(bodyStart, bodyEnd - bodyStart);

			// Cleared before the call so that a success leaves no stale error from an earlier
			// request.
			_lastError = string.Empty;
			_lastErrorCode = 0;

			WebResponse response = null;

			try
			{
				// The endpoint is NetucateAPIUrl, the same URL that GetLoginURL and BuildJoinURL
				// cut at 'services'.
				WebRequest request = WebRequest.Create(_mandator.NetucateAPIUrl);

				request.Timeout = _requestTimeout;
				request.Method = "POST";

				// Closing the writer finishes the request body before GetResponse sends it.
				StreamWriter writer = new StreamWriter(request.GetRequestStream());
				writer.Write(xmlRequest);
				writer.Close();

				// HTTP error statuses surface here as a WebException and are handled in the catch
				// below.
				response = request.GetResponse();

				if (withMultipart)
				{
					string responseString = string.Empty;
					using (StreamReader sr = new StreamReader(response.GetResponseStream()))
					{
						responseString = sr.ReadToEnd();
					}

					if (!string.IsNullOrEmpty(responseString))
					{
						try
						{
							// Keeps the text from the opening envelope tag through the end of the
							// closing tag, dropping any multipart framing before and after it. If
							// either tag is missing, Substring throws and the catch logs the raw
							// reply.
							int bb = responseString.IndexOf("<SOAP-ENV:Envelope");
							int eb = responseString.IndexOf("</SOAP-ENV:Envelope>") + "</SOAP-ENV:Envelope>".Length;
							responseString = responseString.Substring(bb, eb - bb);

							return XDocument.Parse(responseString);
						}
						catch (Exception ex2)
						{
							log.Error("Exception in multipart Request: " + ex2 + responseString);
						}
					}

					// This return sits inside the try. A multipart reply that cannot be parsed
					// therefore yields null without setting _lastError and without the request
					// logging that follows the catch blocks.
					return null;
				}
				else
				{
					// A non-multipart reply must be one XML document. A parse failure lands in the
					// generic catch as code 2.
					return XDocument.Load(response.GetResponseStream());
				}
			}
			catch (WebException webEx)
			{

				// A protocol error with a body, such as a SOAP fault sent with an HTTP error
				// status, is parsed and passed to CheckResponse, which fills the error fields with
				// the server's detail. Other network failures become code 3.
				if (webEx.Response != null &&
					webEx.Status == WebExceptionStatus.ProtocolError)
				{
					// The error body is read as text first, so an empty body can be told apart
					// from a body that is not XML.
					string strResponse = new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd();
					if (!string.IsNullOrEmpty(strResponse))
					{
						try
						{
							XDocument xdoc = XDocument.Parse(strResponse);
							CheckResponse(xdoc);
						}
						catch (Exception ex2)
						{
							// If the error body is not XML, the text of the parse exception
							// becomes the error, with code 3.
							_lastError = ex2.ToString();
							_lastErrorCode = 3; //internal error;
							log.Error("Error checking reponse: " + ex2);
						}
					}
					else
					{
						_lastError = webEx.Message;
						_lastErrorCode = 3; //internal error;
						log.Error("No web exception reponse.");
					}
				}
				else
				{
					_lastError = webEx.Message;
					_lastErrorCode = 3; //internal error;
				}

				// Logged for every WebException, after the error fields have been set.
				log.Error(webEx);
			}
			catch (Exception ex)
			{
				_lastError = ex.Message;
				_lastErrorCode = 2; //unknown error;

				log.Error(ex);
			}
			finally
			{
				// Closing the response releases the connection on every path, including the early
				// returns inside the try.
				if (response != null)
				{
					response.Close();
				}
			}

			// Reached only after a caught exception. It logs the error together with the request
			// body, with password elements masked.
			log.Error("Last error code: " + _lastErrorCode.ToString() + " Last error: " + _lastError + MaskPasswords(logXml));

			// The template holds the escaped form of the registrar password, so that exact string
			// is replaced with asterisks before MaskPasswords handles elements whose tag name
			// contains 'password'. An empty password is skipped because string.Replace throws on
			// an empty search string.
			string registrarPassword = EscapeXml(_mandator.NetucateRegistrarPassword);
			string loggedRequest = string.IsNullOrEmpty(registrarPassword) ?
				xmlRequest : xmlRequest.Replace(registrarPassword, "********");
			log.Error("Full request: " + MaskPasswords(loggedRequest));

			// Every failure path ends with null, which CheckResponse turns into false.
			return null;
		}
		
		/// <summary>
		/// Sends the SOAP envelope and a binary attachment as one multipart/related XOP message. It
		/// returns the raw reply text, multipart framing included, or null on failure, leaving
		/// UploadFile to cut the envelope out of the result.
		/// </summary>
		private string DoRequestMTOM(string xmlRequest, byte[] dataBytes)
		{
			_lastError = string.Empty;
			_lastErrorCode = 0;
			
			WebResponse response = null;

			try
			{
				// A new Content-ID is made for each call, and the envelope refers to the
				// attachment through its $fileCID$ slot.
				string fileCID = Guid.NewGuid().ToString() + "@veldabex.de";
				// The boundary value already begins with '--', so each delimiter line written
				// below begins with four dashes. The header parameter and the delimiter lines use
				// the same value, which is what lets the parts match.
				string boundary = "--MIME_boundary" + Guid.NewGuid();

				WebRequest request = WebRequest.Create(_mandator.NetucateAPIUrl);
				request.Timeout = _requestTimeout;
				request.Method = "POST";
				request.ContentType = "Multipart/Related;start-info=\"text/xml\";type=\"application/xop+xml\";boundary=\"" + boundary + "\";charset=UTF-8";

				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					//request envelope
					writer.WriteLine("--" + boundary);
					writer.WriteLine("Content-Type: application/xop+xml; charset=utf-8; type=\"text/xml\"");
					writer.WriteLine(@"");

					// Inside the XML the @ of the content id is written as %40, while the
					// Content-ID header below keeps the raw form. For example, 'x@y' appears as
					// 'x%40y' in the envelope and as '<x@y>' in the header.
					xmlRequest = xmlRequest.Replace("$fileCID$", fileCID.Replace("@", "%40"));
					writer.Write(xmlRequest);
					writer.WriteLine();

					//request attachment
					writer.WriteLine("--" + boundary);
					writer.WriteLine("Content-Type: application/octet-stream");
					writer.WriteLine(string.Format("Content-ID: <{0}>", fileCID));
					writer.WriteLine("Content-Transfer-Encoding: binary");
					writer.WriteLine();
					// Flushing the writer before writing straight to BaseStream keeps the part
					// headers ahead of the binary data. Without it, the buffered text would land
					// after the attachment bytes.
					writer.Flush();

					Stream postStream = writer.BaseStream;
					postStream.Write(dataBytes, 0, dataBytes.Length);
					postStream.Flush();

					// After the raw bytes, the closing delimiter '--<boundary>--' ends the
					// message.
					writer.WriteLine();
					writer.WriteLine("--" + boundary + "--");
					writer.Flush();
				}

				response = request.GetResponse();

				string responseString = string.Empty;
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{
					responseString = sr.ReadToEnd();
				}

				// The reply is returned unparsed because it is multipart, and callers extract the
				// SOAP envelope themselves.
				return responseString;

			}
			catch (WebException webEx)
			{
				// Error handling mirrors DoRequest, but failures are logged as warnings and the
				// request text is not logged.
				if (webEx.Response != null &&
					webEx.Status == WebExceptionStatus.ProtocolError)
				{
					String strResponse = new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd();
					try
					{
						XDocument xdoc = XDocument.Parse(strResponse);
						CheckResponse(xdoc);

					}
					catch (Exception ex2)
					{
						_lastError = ex2.Message;
						_lastErrorCode = 3; //internal error;
						log.Error("Server Error: " + ex2.ToString());
					}
				}
				else
				{
					_lastError = webEx.Message;
					_lastErrorCode = 3; //internal error;
				}
				log.Warn(webEx);
			}
			catch (Exception ex)
			{
				log.Warn(ex);
				_lastError = ex.Message;
				_lastErrorCode = 2; //unknown error;
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
			}

			return null;
		}
	

		/// <summary>
		/// Always returns false, so failure branches can write 'return SetLastError(...)'.
		/// </summary>
		private bool SetLastError(string lastError, int lastErrorCode)
		{
			_lastError = lastError;
			_lastErrorCode = lastErrorCode;

			return false;
		}

		private static string EscapeXml(string value)
		{
			// SecurityElement.Escape replaces <, >, &, " and ' with entity references, e.g. 'A&B'
			// becomes 'A&amp;B'.
			return System.Security.SecurityElement.Escape(value);
		}

		private static string MaskPasswords(string xml)
		{
			// Keeps the opening and closing tags and replaces the text between them, for any tag
			// name containing 'password' in any letter case. The backreference \2 requires the
			// closing tag to have the same name, so '<u:newPassword>x</u:newPassword>' becomes
			// '<u:newPassword>********</u:newPassword>'. Only elements whose content has no child
			// elements are matched.
			return Regex.Replace(xml, @"(<([\w:]*password\w*)[^>]*>)[^<]*(</\2>)", "$1********$3", RegexOptions.IgnoreCase);
		}
		#endregion


		#region Virtual Class Room API

		#region public VirtualClassRoomAPI Properties
		/// <summary>
		/// Meaningful only right after a call, because the next request clears it.
		/// </summary>
		public string LastError
		{
			get { return _lastError; }
		}

		public int LastErrorCode
		{
			get { return _lastErrorCode; }
		}

		#endregion Public VirtualClassRoomAPI Properties

		#region public VirtualClassRoomAPI Methods

		#region Users
		/// <summary>
		/// Creates a user under the mandator's customer and returns the server's user id, or an
		/// empty string on failure. Email, first name and surname are checked locally first. If one
		/// is empty, the method records code 303 in the same message format CheckResponse uses and
		/// sends no request.
		/// </summary>
		public string AddUser(IVirtualClassRoomUser netucateUser, string mandatorName)
		{
			#region error check input data
			if (string.IsNullOrEmpty(netucateUser.Email)
					|| string.IsNullOrEmpty(netucateUser.FirstName)
					|| string.IsNullOrEmpty(netucateUser.Surname))
			{
				int errorCode = 303; // the value of an attribute is not valid
				string description = errorCodes.ContainsKey(errorCode) ?
					errorCodes[errorCode].ToString() : string.Empty;
				string request = "createUserRequest";

				SetLastError(string.Format("Request error: {0}. {1}", request, description), errorCode);
				log.ErrorFormat("Vitero error when calling AddUser, at least one of the following user properties is null or empty, but all are required: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(new
				{
					userEmail = netucateUser.Email,
					userFirstName = netucateUser.FirstName,
					userSurname = netucateUser.Surname,
				}));

				return string.Empty;
			}
			#endregion

			StringBuilder tt = LoadRequestXml("AddUserVitero.xml");

			tt.Replace("$customerID$", _mandator.NetucateCustomerId);
			// An empty password is replaced by one that VirtualClassRoomHelper derives from the
			// converted login name and NetucateVersion, so the password slot is always filled.
			tt.Replace("$password$", EscapeXml(string.IsNullOrEmpty(netucateUser.Password) ?
				VirtualClassRoomHelper.GetPasswordForUser(VirtualClassRoomHelper.ConvertLoginName(netucateUser.UserName, _mandator, mandatorName), _mandator.NetucateVersion) : netucateUser.Password));

			VirtualClassRoomHelper.AddUserElements(tt, netucateUser, _mandator, mandatorName);
			string userID = string.Empty;

			#region Request

			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				// Reads the first userid element in the user namespace. FirstOrDefault gives null
				// when the reply has none.
				userID = (from user in response.Descendants(nsUser + "userid")
						  select user.Value).FirstOrDefault();
			}

			#endregion

			return userID;
		}

		/// <summary>
		/// Updates the user identified by UserID. The $username$ slot is filled with an empty
		/// string, and VirtualClassRoomHelper.AddUserElements handles the remaining user slots.
		/// </summary>
		public bool EditUser(IVirtualClassRoomUser viteroUser, string mandatorName)
		{
			StringBuilder tt = LoadRequestXml("EditUserVitero.xml");

			tt.Replace("$id$", EscapeXml(viteroUser.UserID));
			tt.Replace("$username$", string.Empty);
			VirtualClassRoomHelper.AddUserElements(tt, viteroUser, _mandator, mandatorName);

			XDocument response = DoRequest(tt.ToString());

			bool result = CheckResponse(response);

			return result;
		}

		/// <summary>
		/// There is no lookup by name. The whole customer user list is fetched and matched locally
		/// by lowercase username against the lowercase converted login name. Returns an empty
		/// string when the request fails and null when no user matches.
		/// </summary>
		public string GetUserID(string userName, string mandatorName)
		{
			string userID = string.Empty;
			StringBuilder tt = LoadRequestXml("GetUserListVitero.xml");

			tt.Replace("$customerID$", _mandator.NetucateCustomerId);
			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				XNamespace ns = nsUser;

				userID = (from user in response.Descendants(ns + "user")
						  where user.Element(ns + "username").Value.ToLower() ==
							 VirtualClassRoomHelper.ConvertLoginName(userName.ToLower(), _mandator, mandatorName).ToLower()
						  select user.Element(ns + "id").Value).FirstOrDefault();
			}

			return userID;
		}

		public List<IVirtualClassRoomUser> GetUsersList()
		{
			List<IVirtualClassRoomUser> users = new List<IVirtualClassRoomUser>();
			StringBuilder sb = LoadRequestXml("GetUserListVitero.xml");

			sb.Replace("$customerID$", _mandator.NetucateCustomerId);
			XDocument response = DoRequest(sb.ToString());

			if (CheckResponse(response))
			{
				XNamespace ns = nsUser;

				foreach (XElement user in response.Descendants(ns + "user"))
				{
					// id, username, firstname, surname and email are read without null checks. If
					// one is missing, Element returns null and reading Value throws. The four
					// fields below are optional.
					ViteroUser viteroUser = new ViteroUser(
							user.Element(ns + "id").Value,
							user.Element(ns + "username").Value,
							user.Element(ns + "firstname").Value,
							user.Element(ns + "surname").Value,
							user.Element(ns + "email").Value
						);

					if (user.Element(ns + "title") != null)
						viteroUser.Title = user.Element(ns + "title").Value;

					if (user.Element(ns + "company") != null)
						viteroUser.Company = user.Element(ns + "company").Value;

					if (user.Element(ns + "locale") != null)
						viteroUser.Locale = user.Element(ns + "locale").Value;

					if (user.Element(ns + "timezone") != null)
						viteroUser.TimeZone = user.Element(ns + "timezone").Value;

					users.Add(viteroUser);
				}
			}

			return users;
		}

		/// <summary>
		/// Returns the first user element of the reply as a ViteroUser, or null when the request
		/// fails or the reply has no user element. Every field below is read without a null check,
		/// so each element must be present.
		/// </summary>
		public IVirtualClassRoomUser GetUser(string userid)
		{
			StringBuilder tt = LoadRequestXml("GetUserVitero.xml");
			tt.Replace("$userid$", EscapeXml(userid));

			XDocument response = DoRequest(tt.ToString());
			if (CheckResponse(response))
			{
				XNamespace ns = nsUser;

				XElement userXml = response.Descendants(ns + "user").FirstOrDefault();
				if (userXml != null)
				{
					string id = userXml.Element(ns + "id").Value;
					string username = userXml.Element(ns + "username").Value;
					string surname = userXml.Element(ns + "surname").Value;
					string firstname = userXml.Element(ns + "firstname").Value;
					string email = userXml.Element(ns + "email").Value;
					string company = userXml.Element(ns + "company").Value;
					string locale = userXml.Element(ns + "locale").Value;
					string timezone = userXml.Element(ns + "timezone").Value;
					string phone = userXml.Element(ns + "phone").Value;
					string fax = userXml.Element(ns + "fax").Value;
					string mobile = userXml.Element(ns + "mobile").Value;
					string country = userXml.Element(ns + "country").Value;
					string zip = userXml.Element(ns + "zip").Value;
					string city = userXml.Element(ns + "city").Value;
					string street = userXml.Element(ns + "street").Value;

					string customerID = (from customer in userXml.Elements(ns + "customer")
										 where customer.Element(ns + "customerid").Value == _mandator.NetucateCustomerId
										 select customer.Element(ns + "customerid").Value).FirstOrDefault();

					// The id passed in is used as the returned user's id, rather than the id
					// element read above.
					return new ViteroUser(userid, username, firstname, surname, email)
					{
						Company = company,
						Locale = locale,
						TimeZone = timezone,
						Phone = phone,
						Fax = fax,
						Mobile = mobile,
						Country = country,
						Zip = zip,
						City = city,
						Street = street,
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Deletes a user by its server id. The overload below takes the id from a user object.
		/// </summary>
		public bool DeleteUser(string id)
		{
			StringBuilder tt = LoadRequestXml("DeleteUserVitero.xml");

			tt.Replace("$userid$", EscapeXml(id));

			#region Request
			XDocument response = DoRequest(tt.ToString());

			return CheckResponse(response);
			#endregion
		}

		public bool DeleteUser(IVirtualClassRoomUser netucateUser)
		{
			return DeleteUser(netucateUser.UserID);
		}

		#endregion Users

		#region Files (NOT USED)
		/// <param name="fileName"></param>
		/// <param name="dataBytes"></param>
		/// <param name="groupId"></param>
		/// <param name="type"> could be agenda, presentation </param>
		/// <returns>The Node Id of the uploaded file</returns>
		public int UploadFile(string fileName, byte[] dataBytes, string groupId, string type)
		{
			// get folders
			StringBuilder tt = LoadRequestXml("GetGroupFolderVitero.xml");

			// Uploading takes two requests. The group's folder tree is fetched first to find the
			// folder whose name equals type, ignoring case, so 'Agenda' matches 'agenda'. Only
			// then is the file posted to that folder's node id. Every failure path returns -1.
			tt.Replace("$groupid$", EscapeXml(groupId));

			#region get folders

			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				XNamespace ns = nsCms;

				XElement folder =
						(from node in response.Root.Descendants(ns + "folder")
						 where !string.IsNullOrEmpty(node.Element(ns + "name").Value) && node.Element(ns + "name").Value.ToLower().Equals(type.ToLower())
						 select node).FirstOrDefault();

				if (folder != null)
				{
					// Takes the first nodeid among the folder's descendants, in document order.
					XElement nodeId = (from node in folder.Descendants(ns + "nodeid")
									   select node).FirstOrDefault();

					if (nodeId != null && !string.IsNullOrEmpty(nodeId.Value))
					{
						tt = LoadRequestXml("UploadFileVitero.xml");

						tt.Replace("$filename$", EscapeXml(fileName));
						tt.Replace("$foldernodeid$", nodeId.Value);

						string responseString = DoRequestMTOM(tt.ToString(), dataBytes);

						if (!string.IsNullOrEmpty(responseString))
						{
							try
							{
								// Uses the same envelope extraction as the multipart branch of
								// DoRequest, applied here to the raw text from DoRequestMTOM.
								int bb = responseString.IndexOf("<SOAP-ENV:Envelope");
								int eb = responseString.IndexOf("</SOAP-ENV:Envelope>") + "</SOAP-ENV:Envelope>".Length;
								responseString = responseString.Substring(bb, eb - bb);

								response = XDocument.Parse(responseString);
								ns = nsMtom;

								// SingleOrDefault returns null when there is no nodeid but throws
								// when the reply holds more than one.
								XElement uploadNode = (from node in response.Root.Descendants(ns + "nodeid")
													   select node).SingleOrDefault();

								// The node text is converted to the returned id. Missing or empty
								// text gives -1.
								return (uploadNode != null && !string.IsNullOrEmpty(uploadNode.Value)) ?
									Convert.ToInt32(uploadNode.Value) : -1;
							}
							catch (XmlException xmlEx)
							{
								log.Error(xmlEx.ToString());
							}
						}

						return -1;
					}
				}
			}
			#endregion

			return -1;

		}

		/// <summary>
		/// Removes a folder-tree node by id, such as one returned by UploadFile.
		/// </summary>
		public bool DeleteFile(int nodeID)
		{
			StringBuilder tt = LoadRequestXml("DeleteNodeVitero.xml");
			tt.Replace("$nodeid$", nodeID.ToString());

			#region Request

			XDocument response = DoRequest(tt.ToString());

			return CheckResponse(response);
			#endregion
		}

		/// <summary>
		/// Deletes a group by numeric id. internalDeleteActivity sends the same template after
		/// deleting a booking.
		/// </summary>
		public bool DeleteGroup(int groupID)
		{
			StringBuilder tt = LoadRequestXml("DeleteGroupVitero.xml");
			tt.Replace("$groupid$", groupID.ToString());

			#region Request

			XDocument response = DoRequest(tt.ToString());

			return CheckResponse(response);
			#endregion
		}

		#endregion Files

		#region Activities
		/// <summary>
		/// Returns the room sizes that can be booked for the activity's group and time window. When
		/// the activity has no group yet, one is created first and its id is written back through
		/// the ref parameter, so the caller's object keeps that group.
		/// </summary>
		public List<int> GetRoomSizes(ref IVirtualClassRoomActivity virtualClassRoomActivity)
		{
			List<int> roomSizes = new List<int>();

			if (virtualClassRoomActivity.GroupID == null)
			{
				// create group
				StringBuilder sb = LoadRequestXml("CreateGroupVitero.xml");
				// Appending a new GUID makes each group name unique, which avoids error 152 for a
				// repeated name under the same customer.
				sb.Replace("$groupName$", EscapeXml(virtualClassRoomActivity.Title + Guid.NewGuid().ToString()));
				sb.Replace("$customerid$", _mandator.NetucateCustomerId);

				XDocument response = DoRequest(sb.ToString());
				if (CheckResponse(response))
				{
					XNamespace ns = nsGroup;

					XElement groupId = (from node in response.Root.Descendants(ns + "groupid")
									   select node).FirstOrDefault();

					if (groupId != null && !string.IsNullOrEmpty(groupId.Value))
					{
						virtualClassRoomActivity.GroupID = Convert.ToInt32(groupId.Value);
					}
				}
			}


			StringBuilder tt = LoadRequestXml("GetBookableRoomsVitero.xml");

			// If group creation failed, GroupID is still null, and a null int? formats as an empty
			// string here.
			tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());
			// Times use 'yyyyMMddHHmm', so a start at 09:30 ends in '0930'. A missing start or end
			// leaves its slot empty.
			tt.Replace("$start$",
				virtualClassRoomActivity.Start.HasValue ?
				virtualClassRoomActivity.Start.Value.ToString("yyyyMMddHHmm") : string.Empty);
			tt.Replace("$end$",
				virtualClassRoomActivity.End.HasValue ?
				virtualClassRoomActivity.End.Value.ToString("yyyyMMddHHmm") : string.Empty);

			#region GetRoomSizes
			XDocument roomsResponse = DoRequest(tt.ToString());

			if (CheckResponse(roomsResponse))
			{
				XNamespace ns = nsLicence;

				// Each roomsize element in the licence namespace becomes one entry. The query runs
				// at ToList, where non-numeric text would throw.
				var temproomSizes =
				   from node in roomsResponse.Root.Descendants(ns + "roomsize")
				   select Convert.ToInt32(node.Value);

				roomSizes.AddRange(temproomSizes.ToList());
			}
			#endregion

			return roomSizes;
		}

		/// <summary>
		/// Reuses an existing booking with the same title in the group's time window, or creates
		/// one and adds three folders under the group's root folder. ActivityID is written back
		/// through the ref parameter. Returns true for a reused booking or once the root folder is
		/// found. A false result can still follow a booking that was already created.
		/// </summary>
		public bool AddActivity(ref IVirtualClassRoomActivity virtualClassRoomActivity)
		{
			string bookingId = string.Empty;

			StringBuilder tt = LoadRequestXml("GetBookingByGroupAndDateVitero.xml");

			tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());
			tt.Replace("$start$", virtualClassRoomActivity.Start == null ?
				string.Empty : virtualClassRoomActivity.Start.Value.ToString("yyyyMMddHHmm"));

			tt.Replace("$end$", virtualClassRoomActivity.End == null ?
				string.Empty : virtualClassRoomActivity.End.Value.ToString("yyyyMMddHHmm"));

			#region check if activity exists
			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				// Copied to a local because a ref parameter cannot be captured by the lambda
				// below.
				IVirtualClassRoomActivity activity = virtualClassRoomActivity;

				// Matches the eventname text exactly, including case, and takes its parent element
				// as the booking.
				var activitys = from booking in response.Root.Descendants(nsBooking + "eventname").Where(booking => booking.Value == activity.Title).Select(booking => booking.Parent)
								select booking;

				// search for a booking with the same title
				XElement boo = activitys.FirstOrDefault();
				if (boo != null && boo.Element(nsBooking + "bookingid") != null)
				{
					bookingId = boo.Element(nsBooking + "bookingid").Value;
				}
			}
			#endregion

			// create activity if not already exists
			if (string.IsNullOrEmpty(bookingId))
			{
				// create activitys
				tt = LoadRequestXml("CreateBookingVitero.xml");

				// RoomSize, StartBuffer and EndBuffer are inserted as plain ToString numbers. Only
				// Title is XML-escaped.
				tt.Replace("$roomsize$", virtualClassRoomActivity.RoomSize.ToString());
				tt.Replace("$start$", virtualClassRoomActivity.Start == null ?
					string.Empty : virtualClassRoomActivity.Start.Value.ToString("yyyyMMddHHmm"));
				tt.Replace("$end$", virtualClassRoomActivity.End == null ?
					string.Empty : virtualClassRoomActivity.End.Value.ToString("yyyyMMddHHmm"));
				tt.Replace("$startbuffer$", virtualClassRoomActivity.StartBuffer.ToString());
				tt.Replace("$endbuffer$", virtualClassRoomActivity.EndBuffer.ToString());
				tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());
				tt.Replace("$eventname$", EscapeXml(virtualClassRoomActivity.Title));

				// response
				response = DoRequest(tt.ToString());

				// read response
				if (CheckResponse(response))
				{
					XNamespace ns = nsBooking;
					// SingleOrDefault throws if the reply contains more than one bookingid.
					XElement id = (from node in response.Root.Descendants(ns + "bookingid")
								   select node).SingleOrDefault();

					if (id != null)
					{
						virtualClassRoomActivity.ActivityID = id.Value;

						// create activity folders: presentation, agenda and welcome
						// get root folder for added group
						tt = LoadRequestXml("GetGroupFolderVitero.xml");

						tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());

						response = DoRequest(tt.ToString());

						if (CheckResponse(response))
						{
							ns = nsCms;

							// The first folder element in document order is taken as the group's
							// root folder.
							XElement folderGroupXml =
								(from node in response.Root.Descendants(ns + "folder")
								 select node).FirstOrDefault();

							if (folderGroupXml != null)
							{
								XElement nodeId = folderGroupXml.Element(ns + "nodeid");

								if (nodeId != null && !string.IsNullOrEmpty(nodeId.Value))
								{
									#region presentation

									// The three folders differ only in name and display type. A
									// failed creation is logged, and the next folder is still
									// attempted.
									tt = LoadRequestXml("CreateFolderVitero.xml");

									tt.Replace("$nodeid$", nodeId.Value);
									tt.Replace("$name$", "Presentation");
									tt.Replace("$displaytype$", "3");

									// post set room response
									response = DoRequest(tt.ToString());

									if (!CheckResponse(response))
									{
										log.Error("Cannot create presentation folder. Error: " + this.LastError);
									}
									#endregion presentation

									#region agenda
									tt = LoadRequestXml("CreateFolderVitero.xml");

									tt.Replace("$nodeid$", nodeId.Value);
									tt.Replace("$name$", "Agenda");
									tt.Replace("$displaytype$", "1");

									// post set room response
									response = DoRequest(tt.ToString());

									if (!CheckResponse(response))
									{
										log.Error("Cannot create agenda folder. Error: " + this.LastError);
									}
									#endregion agenda

									#region welcome
									tt = LoadRequestXml("CreateFolderVitero.xml");

									tt.Replace("$nodeid$", nodeId.Value);
									tt.Replace("$name$", "Welcome");
									tt.Replace("$displaytype$", "5");

									// post set room response
									response = DoRequest(tt.ToString());

									if (!CheckResponse(response))
									{
										log.Error("Cannot create welcome folder. Error: " + this.LastError);
									}
									#endregion welcome

									// Returns true even if some folder creations failed, since
									// those failures are only logged.
									return true;
								}
							}
							else
							{
								log.Error("Missing folder group for " +
									virtualClassRoomActivity.GroupID.ToString() +
									". Error: " + this.LastError);
							}
						}
						else
						{
							log.Error("Cannot get folder group for " +
								virtualClassRoomActivity.GroupID.ToString() +
								". Error: " + this.LastError);
						}
					}
				}
			}
			else
			{
				// An existing booking is reused as it is, and its folders are neither checked nor
				// created here.
				virtualClassRoomActivity.ActivityID = bookingId;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Updates the booking's times, buffers and title, then makes sure the presentation, agenda
		/// and welcome folders exist under the group's root folder. Returns false when the update
		/// or the folder lookup fails, or at the first folder that cannot be created.
		/// </summary>
		public bool EditActivity(IVirtualClassRoomActivity virtualClassRoomActivity)
		{
			StringBuilder tt = LoadRequestXml("UpdateActivityVitero.xml");

			// Only the booking's own fields are sent. The group id is used afterwards, for the
			// folder check.
			tt.Replace("$bookingid$", EscapeXml(virtualClassRoomActivity.ActivityID));
			tt.Replace("$start$", virtualClassRoomActivity.Start == null ?
				string.Empty : virtualClassRoomActivity.Start.Value.ToString("yyyyMMddHHmm"));
			tt.Replace("$end$", virtualClassRoomActivity.End == null ?
				string.Empty : virtualClassRoomActivity.End.Value.ToString("yyyyMMddHHmm"));
			tt.Replace("$startbuffer$", virtualClassRoomActivity.StartBuffer.ToString());
			tt.Replace("$endbuffer$", virtualClassRoomActivity.EndBuffer.ToString());
			tt.Replace("$eventname$", EscapeXml(virtualClassRoomActivity.Title));

			#region Update Activity
			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				// create activity folders: presentation, agenda and welcome
				// get root folder for added group
				tt = LoadRequestXml("GetGroupFolderVitero.xml");

				tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());

				response = DoRequest(tt.ToString());

				if (CheckResponse(response))
				{
					var ns = nsCms;

					XElement folderGroupXml =
						(from folder in response.Root.Descendants(ns + "folder")
						 select folder).FirstOrDefault();

					if (folderGroupXml == null)
					{
						log.Error("Cannot get group folder for group ID " +
							virtualClassRoomActivity.GroupID.ToString() + ". Error: " + this.LastError);

						return false;
					}

					XElement nodeId = folderGroupXml.Element(ns + "nodeid");

					if (nodeId == null)
					{
						log.Error("Missing group folder for group ID " +
							virtualClassRoomActivity.GroupID.ToString() + ". Error: " + this.LastError);

						return false;
					}

					// create presentation folder, if dont exist
					bool resultOk = true;
					// Names are compared in lowercase against every name element under the root
					// folder, so folders created by AddActivity as 'Presentation' count as
					// present. Missing folders are created with lowercase names.
					if (!folderGroupXml.Descendants(ns + "name").Any(node => node.Value.ToLower() == "presentation"))
					{
						tt = LoadRequestXml("CreateFolderVitero.xml");

						tt.Replace("$nodeid$", nodeId.Value);
						tt.Replace("$name$", "presentation");
						tt.Replace("$displaytype$", "3");

						response = DoRequest(tt.ToString());

						resultOk = CheckResponse(response);
					}

					// resultOk stays true when the folder already existed, so only a failed
					// creation stops the sequence.
					if (!resultOk)
					{
						log.Error("Cannot create folder presentation. Error: " + this.LastError);
						return resultOk;
					}

					// create agenda folder, if dont exist
					if (!folderGroupXml.Descendants(ns + "name").Any(node => node.Value.ToLower() == "agenda"))
					{
						tt = LoadRequestXml("CreateFolderVitero.xml");

						tt.Replace("$nodeid$", nodeId.Value);
						tt.Replace("$name$", "agenda");
						tt.Replace("$displaytype$", "1");

						response = DoRequest(tt.ToString());

						resultOk = CheckResponse(response);
					}

					if (!resultOk)
					{
						log.Error("Cannot create folder agenda. Error: " + this.LastError);
						return resultOk;
					}

					// create welcome folder, if dont exist
					if (!folderGroupXml.Descendants(ns + "name").Any(node => node.Value.ToLower() == "welcome"))
					{
						tt = LoadRequestXml("CreateFolderVitero.xml");

						tt.Replace("$nodeid$", nodeId.Value);
						tt.Replace("$name$", "welcome");
						tt.Replace("$displaytype$", "5");

						response = DoRequest(tt.ToString());

						resultOk = CheckResponse(response);
					}

					if (!resultOk)
					{
						log.Error("Cannot create folder welcome. Error: " + this.LastError);
					}

					return resultOk;

				}
			}
			#endregion

			return false;
		}

		/// <summary>
		/// Fetches one booking and maps it to a VirtualClassRoomActivity. Returns null when the
		/// request fails or the reply has no booking element.
		/// </summary>
		public IVirtualClassRoomActivity GetActivity(string activityID)
		{
			StringBuilder tt = LoadRequestXml("GetActivityVitero.xml");
			tt.Replace("$bookingid$", EscapeXml(activityID));

			#region Request

			XDocument response = DoRequest(tt.ToString());
			if (CheckResponse(response))
			{
				XNamespace ns = nsBooking;

				XElement activityXml =
				(from activity in response.Root.Descendants(ns + "booking")
				 select activity).SingleOrDefault();

				if (activityXml != null)
				{
					string start = activityXml.Element(ns + "start").Value;
					string end = activityXml.Element(ns + "end").Value;
					string eventname = activityXml.Element(ns + "eventname").Value;

					VirtualClassRoomActivity activity =
						new VirtualClassRoomActivity()
						{
							ActivityID = activityXml.Element(ns + "bookingid").Value,
						};

					activity.Title = eventname;
					// start and end must match 'yyyyMMddHHmm' exactly in the invariant culture.
					// Any other form throws FormatException.
					activity.Start = DateTime.ParseExact(start, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
					activity.End = DateTime.ParseExact(end, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
					activity.GroupID = CommonHelper.GetInt(activityXml.Element(ns + "groupid").Value, 0);

					return activity;
				}
			}
			#endregion

			return null;
		}

		/// <summary>
		/// Deletes the booking and then its group, so the group is treated as belonging to this
		/// activity alone. The group request is sent only after the booking has been deleted, and
		/// the result is false if either step fails.
		/// </summary>
		private bool internalDeleteActivity(IVirtualClassRoomActivity virtualClassRoomActivity)
		{
			StringBuilder tt = LoadRequestXml("DeleteBookingVitero.xml");
			tt.Replace("$bookingid$", EscapeXml(virtualClassRoomActivity.ActivityID));

			#region Request

			XDocument response = DoRequest(tt.ToString());
			if (CheckResponse(response))
			{
				tt = LoadRequestXml("DeleteGroupVitero.xml");
				tt.Replace("$groupid$", virtualClassRoomActivity.GroupID.ToString());

				#region Request

				response = DoRequest(tt.ToString());

				return CheckResponse(response);

				#endregion
			}

			#endregion

			return false;

		}
		/// <summary>
		/// Loads the activity first to learn its group id. An empty id, an unknown id or a booking
		/// without a group throws instead of returning false.
		/// </summary>
		public bool DeleteActivity(string activityID)
		{
			if (string.IsNullOrEmpty(activityID))
			{
				throw new NullReferenceException("activityID is not set to an instance.");
			}

			IVirtualClassRoomActivity virtualClassRoomActivity = this.GetActivity(activityID);

			if (virtualClassRoomActivity == null)
			{
				throw new ArgumentException("Invalid activity ID.");
			}

			if (virtualClassRoomActivity.GroupID == null)
			{
				throw new InvalidOperationException("Missing group ID for appointment.");
			}

			return internalDeleteActivity(virtualClassRoomActivity);
		}

		/// <summary>
		/// Uses the group id already on the object, without a lookup. The checks below throw before
		/// any request is sent.
		/// </summary>
		public bool DeleteActivity(IVirtualClassRoomActivity virtualClassRoomActivity)
		{
			if (virtualClassRoomActivity == null)
			{
				throw new NullReferenceException("virtualClassRoomActivity is not set to an instance.");
			}

			if (string.IsNullOrEmpty(virtualClassRoomActivity.ActivityID))
			{
				throw new NullReferenceException("virtualClassRoomActivity.ActivityID is not set to an instance.");
			}

			if (virtualClassRoomActivity.GroupID == null)
			{
				throw new InvalidOperationException("Missing group ID for appointment.");
			}

			return internalDeleteActivity(virtualClassRoomActivity);
		}

		/// <summary>
		/// Creates a session code for the booking and returns it in a new schedule object. On
		/// failure, the object is returned with SessionCode unset.
		/// </summary>
		public VirtualClassRoomActivitySchedule GetActivitySchedule(string activityID)
		{
			VirtualClassRoomActivitySchedule netucateActivitySchedule = new VirtualClassRoomActivitySchedule();

			XNamespace ns = nsSessionCodeList;

			StringBuilder tt = LoadRequestXml("CreateBookingSessionCodeVitero.xml");

			tt.Replace("$bookingid$", EscapeXml(activityID));

			#region Request

			XDocument response = DoRequest(tt.ToString());
			if (CheckResponse(response))
			{
				// SingleOrDefault throws when the reply contains more than one code element.
				string sessionCode = (from code in response.Root.Descendants(ns + "code")
									  select code.Value).SingleOrDefault();

				if (!string.IsNullOrEmpty(sessionCode))
				{
					netucateActivitySchedule.SessionCode = sessionCode;
				}
			}
			#endregion

			return netucateActivitySchedule;
		}
		#endregion Activities

		#region User activity matching
		/// <summary>
		/// 	Add user to activity and assign him the according role
		/// </summary>
		/// <param name="activityID">Identifier of the activity</param>
		/// <param name="userID">Identifier of the user</param>
		/// <param name="groupID">Identifier of the group of the activity</param>
		/// <param name="isTrainer"> 	True if the user should be a trainer in the virtual classroom
		/// 							False otherwise. Notice that the user HAS TO BE a user in the virtual classroom </param>
		/// <param name="isAssistant"> 	True if the user should be a assistant in the virtual classroom
		/// 							False otherwise. Notice that the user HAS TO BE a user in the virtual classroom </param>
		/// <param name="sendIniviteEmail">True if you want to send an invite email to the user after this operation
		/// 							False otherwise </param>
		/// <returns>True if the operation should success at the end of the operation
		/// 		 False otherwise</returns>
		public bool RegisterUser(
			string activityID,
			string userID,
			string groupID,
			bool isTrainer,
			bool isAssistant,
			bool sendIniviteEmail)
		{
			// Register User
			#region Add user to group
			StringBuilder tt = LoadRequestXml("AddUserToGroupVitero.xml");
			// Registration means group membership. The user is first added to the activity's
			// group, and only for a trainer is the group role then changed in a second request.
			tt.Replace("$groupid$", EscapeXml(groupID));
			tt.Replace("$userid$", EscapeXml(userID));

			XDocument response = DoRequest(tt.ToString());
			#endregion

			if (CheckResponse(response))
			{
				// Add permissions to user
				// NOTE: in the Vitero API the only permission setting is to set a user as
				// a trainer before login into the virtual classroom, for that reason we can
				// only either set a user as a trainer or as a normal user (a normal user will be
				// assigned based on the configuration of the conference).
				//
				// The Vitero API does not supports assistants, for that reason the only difference
				// between a normal user and assistant users is the display in the Veldabex system.
				#region Assign user roles
				if (isTrainer)
				{
					tt = LoadRequestXml("ChangeGroupRoleVitero.xml");
					tt.Replace("$groupid$", EscapeXml(groupID));
					tt.Replace("$userid$", EscapeXml(userID));
					// Role '2' is the value sent for trainers. GetRegisteredUsers reads the same
					// value back as instructor.
					tt.Replace("$role$", "2");

					response = DoRequest(tt.ToString());

					return CheckResponse(response);
				}

				// Non-trainers keep whatever role the group assigns, and a successful add alone
				// makes the result true.
				return true;
				#endregion

			}
			return false;
		}

		/// <summary>
		/// 	Remove user from activity
		/// </summary>
		/// <param name="activityID">Identifier of the activity where the user is going to be removed</param>
		/// <param name="userID">Identifier of the user</param>
		/// <returns></returns>
		public bool UnregisterUser(string activityID, string userID)
		{
			// The booking is needed only for its group id. An unknown activity returns false
			// without sending a removal request.
			IVirtualClassRoomActivity netucateActivity = GetActivity(activityID);
			if (netucateActivity != null)
			{
				StringBuilder tt = LoadRequestXml("UnregisterUserVitero.xml");
				tt.Replace("$groupid$", netucateActivity.GroupID.ToString());
				tt.Replace("$userid$", EscapeXml(userID));
				#region Request
				XDocument response = DoRequest(tt.ToString());
				return CheckResponse(response);
				#endregion
			}

			return false;
		}

		/// <summary>
		/// 	Get a list of the registered users to an Activity
		/// </summary>
		/// <param name="activityID">Identifier of the activity</param>
		/// <returns> A list of IVirtualClassRoomUser instance objects</returns>
		public List<IVirtualClassRoomUser> GetRegisteredUsers(string activityID)
		{
			// Reads the group's participants and then sends one GetUser request per participant.
			// With GetActivity included, n participants cost n + 2 requests.
			List<IVirtualClassRoomUser> users = new List<IVirtualClassRoomUser>();
			IVirtualClassRoomActivity activity = GetActivity(activityID);

			StringBuilder tt = LoadRequestXml("GetParticipantsGroupVitero.xml");
			tt.Replace("$groupid$", activity.GroupID.ToString());

			#region Request
			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				//Namespaces
				XNamespace ns = nsGroup;

				foreach (var participant in response.Root.Descendants(ns + "participant"))
				{
					var userIDTag = participant.Element(ns + "userid");
					if (userIDTag != null)
					{
						IVirtualClassRoomUser user = GetUser(userIDTag.Value);
						if (user != null)
						{
							// Role text '2' maps to instructor, '1' to assistant and anything else
							// to user. The role element must be present.
							user.UserRoleType = participant.Element(ns + "role").Value == "2" ? VirtualClassRoomUserRoleType.instructor :
								participant.Element(ns + "role").Value == "1" ? VirtualClassRoomUserRoleType.assistant : VirtualClassRoomUserRoleType.user;
							users.Add(user);
						}
					}
				}
			}
			#endregion

			return users;
		}

		/// <summary>
		/// Lists the user's bookings inside a fixed time window whose group role equals
		/// userRoleType. Titles combine the group name, event name and time. Each group's name and
		/// role are fetched once and cached in groups.
		/// </summary>
		public List<IVirtualClassRoomActivity> GetUserRegistration(string userID, VirtualClassRoomUserRoleType userRoleType, bool includedExpired)
		{
			List<IVirtualClassRoomActivity> activities = new List<IVirtualClassRoomActivity>();

			// collection of group name and role for whole method
			Hashtable groups = new Hashtable();

			StringBuilder tt = LoadRequestXml("GetUserRegistrationVitero.xml");

			tt.Replace("$userID$", EscapeXml(userID));
			tt.Replace("$customerid$", _mandator.NetucateCustomerId);

			DateTime dtStart = DateTime.Now;
			dtStart = dtStart.AddMonths(-1);

			// The window starts on the first day of the previous month at 00:00 and ends on the
			// first day of the month 60 months ahead. When run in March, for example, start is
			// '<year>02010000', which is yyyyMM followed by day 01 and time 0000.
			string start = dtStart.ToString("yyyyMM") + "010000";
			tt.Replace("$start$", start);

			DateTime dtEnd = DateTime.Now;
			dtEnd = dtEnd.AddMonths(+60);

			string end = dtEnd.ToString("yyyyMM") + "010000";
			tt.Replace("$end$", end);

			#region Request
			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				XNamespace ns = nsBooking;

				// Bookings are read from any depth in the booking namespace. Each one needs a
				// groupid, and those that match also need start, end and bookingid.
				foreach (XElement eventItem in response.Descendants(ns + "booking"))
				{
					string groupName = string.Empty;
					VirtualClassRoomUserRoleType roleType = VirtualClassRoomUserRoleType.user;

					string groupId = eventItem.Element(ns + "groupid").Value;

					// Only successful group lookups are cached. A failing group is therefore
					// requested again for each of its bookings, and meanwhile counts as role user
					// with an empty name.
					if (!groups.ContainsKey(groupId))
					{
						// get group name of booking object
						StringBuilder sbt = LoadRequestXml("GetGroupVitero.xml");
						sbt.Replace("$groupid$", groupId);

						XDocument respons = DoRequest(sbt.ToString());
						if (CheckResponse(respons))
						{
							XNamespace nsGroup = this.nsGroup;

							groupName = respons.Descendants(nsGroup + "name").FirstOrDefault().Value;

							// The participant's role text is converted to int and cast to the
							// enum. A user who is not a participant makes SingleOrDefault return
							// null, which Convert.ToInt32 turns into 0.
							roleType = (VirtualClassRoomUserRoleType)Convert.ToInt32(
								(from p in respons.Descendants(nsGroup + "participant")
								 where p.Element(nsGroup + "userid").Value == userID
								 select p.Element(nsGroup + "role").Value).SingleOrDefault());

							groups[groupId] = new Tuple<string, VirtualClassRoomUserRoleType>(groupName, roleType);
						}
					}
					else
					{
						groupName = ((Tuple<string, VirtualClassRoomUserRoleType>)groups[groupId]).Item1;
						roleType = ((Tuple<string, VirtualClassRoomUserRoleType>)groups[groupId]).Item2;
					}

					if (roleType == userRoleType)
					{
						string startDt = eventItem.Element(ns + "start").Value;
						string endDt = eventItem.Element(ns + "end").Value;

						// The title becomes '(group name) event name', and the date text built
						// below is appended to it.
						string title = string.Format("({0}) {1}", groupName,
							(eventItem.Element(ns + "eventname") != null ? eventItem.Element(ns + "eventname").Value : string.Empty));

						string dtText = string.Empty;

						// Compares the first eight characters, the yyyyMMdd date. A booking within
						// one day prints ' dd.MM.yyyy (HH:mm - HH:mm)'; otherwise both dates are
						// printed with their times. Example: 10:00 to 11:30 on one day gives '
						// dd.MM.yyyy (10:00 - 11:30)' with that day's digits filled in.
						if (startDt.Substring(0, 8).Equals(endDt.Substring(0, 8)))
						{
							dtText = string.Format(" {0}.{1}.{2} ({3}:{4} - {5}:{6})",
								startDt.Substring(6, 2), startDt.Substring(4, 2), startDt.Substring(0, 4),
								startDt.Substring(8, 2), startDt.Substring(10, 2),
								endDt.Substring(8, 2), endDt.Substring(10, 2));
						}
						else
						{
							dtText = string.Format(" {0}.{1}.{2} ({3}:{4}) - {5}.{6}.{7} ({8}:{9})",
								startDt.Substring(6, 2), startDt.Substring(4, 2), startDt.Substring(0, 4),
								startDt.Substring(8, 2), startDt.Substring(10, 2),
								endDt.Substring(6, 2), endDt.Substring(4, 2), endDt.Substring(0, 4),
								endDt.Substring(8, 2), endDt.Substring(10, 2));
						}


						string eventID = eventItem.Element(ns + "bookingid").Value;

						VirtualClassRoomActivity eventItemUser =
							new VirtualClassRoomActivity()
							{
								ActivityID = eventID,
								Title = title + dtText
							};

						activities.Add(eventItemUser);
					}
				}
			}
			#endregion

			return activities;
		}

		#endregion User activity matching

		#region Other advanced methods and operations
		/// <summary>
		///	Get the login URL for a specific user
		/// </summary>
		/// <param name="userID">User ID</param>
		/// <returns>Login URL for a specific user</returns>
		public string GetLoginURL(string userID)
		{
			// Requests a session code for the user that is valid until one day from now. The last
			// code in the reply is turned into a login URL built from NetucateAPIUrl.
			string loginURL = string.Empty;
			StringBuilder sb = LoadRequestXml("GetLoginURLVitero.xml");

			sb.Replace("$userid$", EscapeXml(userID));

			DateTime expirationDt = DateTime.Now;
			expirationDt = expirationDt.AddDays(1);

			sb.Replace("$expiration$",expirationDt.ToString("yyyyMMddHHmm"));

			#region Request
			XDocument doc = DoRequest(sb.ToString());

			if (CheckResponse(doc))
			{
				XNamespace ns = nsSessionCodeList;

				string sessionCode = doc.Descendants(ns + "code").Last().Value;
				if (!string.IsNullOrEmpty(sessionCode))
				{
					// Everything before the last 'services', searched in lowercase, is kept, so
					// '<base>/services/...' becomes '<base>/user/index.htm?code=<code>'. When
					// 'services' is absent or sits at position 0, the result stays empty.
					int pos = _mandator.NetucateAPIUrl.ToLower().LastIndexOf("services");

					if (pos > 0)
					{
						loginURL = _mandator.NetucateAPIUrl.Substring(0, pos) + "user/index.htm" + "?code=" + sessionCode;
					}
				}
			}
			#endregion

			return loginURL;
		}

		/// <summary>
		/// 	Get the join URL
		/// </summary>
		/// <param name="activityID">Identifier of the activity</param>
		/// <param name="userID">Identifier of the user</param>
		/// <returns>Join URL</returns>
		public string GetJoinURL(string activityID, string userID)
		{
			// Reuses the last session code the server already holds for this booking and user, and
			// creates a new code only when none comes back. BuildJoinURL then turns the code into
			// a URL.
			StringBuilder sb;

			#region Get SessionCode
			sb = LoadRequestXml("GetJoinURLVitero.xml");
			sb.Replace("$bookingid$", EscapeXml(activityID));
			sb.Replace("$userid$", EscapeXml(userID));
			#region Request
			XDocument response = DoRequest(sb.ToString());

			if (CheckResponse(response))
			{
				XNamespace ns = nsSessionCodeList;

				// The Count() > 0 check guards Last(). The code is taken from the code child of
				// the final sessioncode element.
				string sessionCode = (response.Root.Descendants(ns + "sessioncode").Count() > 0) ?
					response.Root.Descendants(ns + "sessioncode").Last().Element(ns + "code").Value : null;

				if (string.IsNullOrEmpty(sessionCode))
				{
					sb = LoadRequestXml("CreateSesssionCodeVitero.xml");
					sb.Replace("$userid$", EscapeXml(userID));
					sb.Replace("$bookingid$", EscapeXml(activityID));

					#region Request

					response = DoRequest(sb.ToString());

					if (CheckResponse(response))
					{
						ns = nsSessionCodeList;

						sessionCode = response.Descendants(ns + "code").Last().Value;
					}
					#endregion
				}

				// BuildJoinURL is called whenever the first request succeeded, even if no code
				// could be created. In that case the sessionCode argument is empty or null.
				return BuildJoinURL(sessionCode);
			}
			#endregion
			#endregion Get SessionCode

			// Only a failed lookup request returns an empty string here.
			return string.Empty;
		}

		/// <summary>
		/// 	Build Join URL
		///
		///		If the virtual class room is implemented by vitero the requesting a join URL
		///		will be referring directly to the vitero server, as of this it is necessary
		///		to redirect this Join URL to the local implementation in the Veldabex system.
		///
		///		Notice that this method is called by the method GetJoinURL as the last step
		///		before returning the Join URL to the UUT Client
		/// </summary>
		/// <param name="sessionCode">Session Code number</param>
		/// <returns></returns>
		public string BuildJoinURL(string sessionCode)
		{
			// VirtualSessionUrlClient takes precedence, with a trailing '/' added if missing. Both
			// 'X' and 'X/' therefore give 'X/start.htm?sessionCode=<code>'.
			string url = _mandator.VirtualSessionUrlClient;

			if (!string.IsNullOrEmpty(url))
			{
				if (!url.EndsWith("/")) url = url + "/";

				return url + "start.htm?sessionCode=" + sessionCode;
			}

			// if not defined, user is calling Virtual Class Room above ServicesProxy Layer
			#region use default
			int pos = _mandator.NetucateAPIUrl.ToLower().LastIndexOf("services");

			// Otherwise the API URL is cut at the last 'services', as in GetLoginURL, giving
			// '<base>/start.htm?sessionCode=<code>'. If there is no usable position, the result is
			// an empty string.
			if (pos > 0)
			{
				return _mandator.NetucateAPIUrl.Substring(0, pos) + "start.htm" + "?sessionCode=" + sessionCode;
			}
			#endregion

			return string.Empty;
		}
		#endregion

		#region etc
		/// <summary>
		///  	Set the password of the user
		/// </summary>
		/// <param name="viteroUser"> User to be added</param>
		/// <returns>True if the password has been set properly</returns>
		public bool SetPassword(IVirtualClassRoomUser viteroUser, string mandatorName)
		{
			return true;
		}

		/// <summary>
		/// 	Set password by login name
		/// </summary>
		/// <param name="loginName">Username</param>
		/// <returns>True if the user has been set properly</returns>
		public bool SetPassword(string loginName, string mandatorName)
		{
			return true;
		}

		/// <summary>
		/// Synchronize with conferencing tool
		/// </summary>
		public void SyncUsers(bool forceWrite)
		{
			SyncUsers(false, null);
		}

		public void SyncUsers()
		{
			// Runs the full sync without forced writes and without progress feedback.
			SyncUsers(false);
		}

		/// <summary>
		/// Mirrors every local user of the mandator to the service. Users missing remotely are
		/// created, and existing ones are edited when a field differs or forceWrite is set. The
		/// remote list is fetched once before the loop, so users created during the run are not in
		/// it. Failures are counted and logged, never thrown, and feedback receives progress and a
		/// final message.
		/// </summary>
		public void SyncUsers(bool forceWrite, LongTermOperationFeedbackDelegate feedback)
		{
			int progress = 0;
			int maxRecords = 0;

			// get local users
			DataTable localUsers = BOUser
								.GetUsersData(_mandator.Id, null, BOUser.SortSpec.CodeNameAsc, 1, int.MaxValue, "%", null, null, null, ref maxRecords, null);

			// Progress is reported as a percentage, starting at 0 while the remote list is
			// fetched.
			if (feedback != null)
			{
				OnProgress(0, _mandator.ResourceString("BizObject.Netucate.NetucateAPI.GetUserList"), feedback);
			}

			// get remote users
			List<IVirtualClassRoomUser> remoteUsers = GetUsersList();

			int errors = 0;
			maxRecords = 0;

			foreach (DataRow row in localUsers.Rows)
			{
				// load local user data into netucate user object
				string userName = row["loginName"].ToString();
				string email = row["email"].ToString().Trim();
				string firstName = row["firstName"].ToString().Trim();
				string surname = row["lastName"].ToString().Trim();
				// Optional columns are read only when not DBNull, giving empty strings otherwise.
				// loginName, email, firstName and lastName are read directly.
				string phone = row.IsNull("phone") ? string.Empty : row["phone"].ToString().Trim();
				string company = row.IsNull("companyAD") ? string.Empty : row["companyAD"].ToString().Trim();
				string city = row.IsNull("town") ? string.Empty : row["town"].ToString().Trim();
				string country = row.IsNull("country") ? string.Empty : row["country"].ToString().Trim();
				string mobile = row.IsNull("mobile") ? string.Empty : row["mobile"].ToString().Trim();
				string streetName = row.IsNull("streetname") ? string.Empty : row["streetname"].ToString().Trim();
				string streetNumber = row.IsNull("streetnumber") ? string.Empty : row["streetnumber"].ToString().Trim();
				string zip = row.IsNull("zipcode") ? string.Empty : row["zipcode"].ToString().Trim();
				string title = row.IsNull("title") ? string.Empty : row["title"].ToString().Trim();
				// Language_ID '1031' and null map to 'de', '1036' maps to 'fr_FR', and any other
				// value maps to 'en'.
				string locale = (row.IsNull("Language_ID")) ? "de" : (row["Language_ID"].ToString() == "1031") ? "de" : (row["Language_ID"].ToString() == "1036") ? "fr_FR" : "en";
				string mandatorName = (row.IsNull("mandator_name")) ? string.Empty : row["mandator_name"].ToString();

				// Matches on the lowercase converted login name, the same comparison GetUserID
				// uses.
				IVirtualClassRoomUser virtualClassRoomUser = remoteUsers.Find(u => u.UserName.ToLower() == VirtualClassRoomHelper.ConvertLoginName(userName, _mandator, mandatorName).ToLower());

				if (virtualClassRoomUser == null)
				{
					// First name and surname are required to create a user. An empty email falls
					// back to a fixed default address, since AddUser rejects an empty one.
					if (!string.IsNullOrEmpty(firstName)
						&& !string.IsNullOrEmpty(surname))
					{
						ViteroUser viteroUser = new ViteroUser(string.Empty, userName, firstName, surname,
							string.IsNullOrEmpty(email) ? "none@vitero.net" : email);

						viteroUser.UserRoleType = VirtualClassRoomUserRoleType.user;
						viteroUser.Phone = phone;
						viteroUser.Company = company;
						viteroUser.City = city;
						viteroUser.Country = country;
						viteroUser.Mobile = mobile;

						// The street is 'name number' trimmed, so an empty number leaves just the
						// street name.
						viteroUser.Street = (streetName + " " + streetNumber).Trim();
						viteroUser.Title = title;
						viteroUser.Zip = zip;
						viteroUser.Locale = locale;

						// add user						
						if (string.IsNullOrEmpty(this.AddUser(viteroUser, mandatorName)))
						{
							// AddUser signals failure with an empty id, and _lastError still holds
							// the reason at this point.
							errors++;
							log.Warn(string.Format("problems creating user {0}: {1}", viteroUser.UserName, this._lastError));
						}

					}
					else
					{
						log.Warn(
							string.Format("Not possible to add user with loginName {0} because ", userName) +
							(string.IsNullOrEmpty(firstName) ? "firstName is empty " : string.Empty) +
							(string.IsNullOrEmpty(surname) ? " lastName is empty" : string.Empty));
					}
				}
				else
				{
					string newStreet = (streetName + " " + streetNumber).Trim();
					// write starts as forceWrite and becomes true at the first differing field.
					// Each differing field is copied onto the remote object, which EditUser then
					// sends.
					bool write = forceWrite;

					// An empty local email never overwrites the remote one.
					if (!string.IsNullOrEmpty(email)
						&& virtualClassRoomUser.Email != email)
					{
						write = true;
						virtualClassRoomUser.Email = email;
					}

					// The remote username is compared with the converted login name, the form the
					// service stores.
					if (virtualClassRoomUser.UserName !=
						VirtualClassRoomHelper.ConvertLoginName(userName, _mandator, mandatorName))
					{
						write = true;
						virtualClassRoomUser.UserName = userName;
					}

					if (virtualClassRoomUser.FirstName != firstName)
					{
						write = true;
						virtualClassRoomUser.FirstName = firstName;
					}
					if (virtualClassRoomUser.Surname != surname)
					{
						write = true;
						virtualClassRoomUser.Surname = surname;
					}
					if (!string.IsNullOrEmpty(email)
						&& virtualClassRoomUser.Email != email)
					{
						write = true;
						virtualClassRoomUser.Email = email;
					}
					if (virtualClassRoomUser.Phone != phone)
					{
						write = true;
						virtualClassRoomUser.Phone = phone;
					}
					if (virtualClassRoomUser.Company != company)
					{
						write = true;
						virtualClassRoomUser.Company = company;
					}

					if (virtualClassRoomUser.City != city)
					{
						write = true;
						virtualClassRoomUser.City = city;
					}

					if (virtualClassRoomUser.Country != country)
					{
						write = true;
						virtualClassRoomUser.Country = country;
					}

					if (virtualClassRoomUser.Mobile != mobile)
					{
						write = true;
						virtualClassRoomUser.Mobile = mobile;
					}

					if (virtualClassRoomUser.Street != newStreet)
					{
						write = true;
						virtualClassRoomUser.Street = newStreet;
					}

					if (virtualClassRoomUser.Zip != zip)
					{
						write = true;
						virtualClassRoomUser.Zip = zip;
					}

					if (virtualClassRoomUser.Title != title)
					{
						write = true;
						virtualClassRoomUser.Title = title;
					}

					if (virtualClassRoomUser.Locale != locale)
					{
						write = true;
						virtualClassRoomUser.Locale = locale;
					}

					// write only if forced or user attributes has changed
					if (write && !this.EditUser(virtualClassRoomUser, mandatorName))
					{
						errors++;
						log.Warn(string.Format("problems editing user {0}: {1}", virtualClassRoomUser.UserName, this._lastError));
					}

				}

				progress++;

				// Progress is reported every tenth user. With 250 local users, the tenth reports
				// 100.0 * 10 / 250 = 4 percent.
				if (progress % 10 == 0 && feedback != null)
				{
					OnProgress((int)(100.0 * progress / localUsers.Rows.Count), _mandator.ResourceString("BizObject.Netucate.NetucateAPI.CreateUpdateUsers"), feedback);
				}
			}

			if (feedback != null)
			{
				OnProgress(0, _mandator.ResourceString("BizObject.Netucate.NetucateAPI.DeleteUsers"), feedback);
			}

			// finish sync
			if (feedback != null)
			{
				// The finish message includes the error count when any create or edit failed.
				if (errors > 0)
				{
					OnFinish(string.Format(_mandator.ResourceString("BizObject.Netucate.NetucateAPI.SyncDoneWithWarningsErrors"), errors),
						null, feedback);
				}
				else
				{
					OnFinish(_mandator.ResourceString("BizObject.Netucate.NetucateAPI.SyncDone"), null, feedback);
				}
			}
		}


		/// <summary>
		/// Entry point for the long-term operation base class. It runs the sync with feedback and
		/// without forced writes.
		/// </summary>
		public override void Run(LongTermOperationFeedbackDelegate feedback)
		{
			SyncUsers(false, feedback);
		}
		#endregion region etc
		#endregion public VirtualClassRoomAPI Methods
		#endregion Virtual Class Room API


		/// <summary>
		/// Get Groups folders
		/// </summary>
		/// <param name="groupID"></param>
		/// <returns></returns>
		public XDocument GetGroupFolders(string groupID)
		{
			// Returns the raw folder tree of a group, or null with LastError set. AddActivity and
			// EditActivity read the same kind of reply to find the root folder.
			StringBuilder sbt = LoadRequestXml("GetGroupFolderVitero.xml");
			sbt.Replace("$groupid$", EscapeXml(groupID));

			XDocument response = DoRequest(sbt.ToString());

			if (this.CheckResponse(response))
			{
				return response;
			}

			return null;
		}

		public XDocument GetSessionsRecording(string start, string end, string groupID, string customerID)
		{
			// Returns the whole reply document for the caller to read, or null when the request
			// fails. start and end are passed through as given, only XML-escaped.
			StringBuilder tt = LoadRequestXml("GetSessionsRecordingVitero.xml");

			tt.Replace("$timeslotstart$", EscapeXml(start));
			tt.Replace("$timeslotend$", EscapeXml(end));

			tt.Replace("$groupid$", EscapeXml(groupID));
			tt.Replace("$customerid$", EscapeXml(customerID));

			#region Request

			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				return response;
			}
			#endregion

			return null;
		}

		public XDocument GetSessionUsersRecording(string start, string end, string groupID, string customerID)
		{
			// Same request shape as GetSessionsRecording, using a different template.
			StringBuilder tt = LoadRequestXml("GetSessionUsersRecordingVitero.xml");

			tt.Replace("$timeslotstart$", EscapeXml(start));
			tt.Replace("$timeslotend$", EscapeXml(end));
			tt.Replace("$groupid$", EscapeXml(groupID));
			tt.Replace("$customerid$", EscapeXml(customerID));

			#region Request

			XDocument response = DoRequest(tt.ToString());

			if (CheckResponse(response))
			{
				return response;
			}
			#endregion

			return null;
		}

		public bool UploadUserPicture(string userID, string filename, string file, string type = null)
		{
			// The file content travels as escaped text inside the envelope, unlike the binary
			// attachment in UploadFile. An empty type sends '0'.
			StringBuilder tt = LoadRequestXml("UploadAvatarVitero.xml");

			tt.Replace("$userid$", EscapeXml(userID));
			tt.Replace("$filename$", EscapeXml(filename));
			tt.Replace("$file$", EscapeXml(file));
			tt.Replace("$type$", string.IsNullOrEmpty(type) ? "0" : EscapeXml(type));

			#region Request

			XDocument response = DoRequest(tt.ToString());

			return CheckResponse(response);

			#endregion
		}
	}
}
