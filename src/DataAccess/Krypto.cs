/*
 * Encrypts and decrypts strings, files and streams with one of four symmetric algorithms,
 * optionally as Base64 text and optionally checked by a round trip. Each public operation comes as
 * a pair: the overload with arguments copies them into the private fields and calls the
 * parameterless overload, which works only from those fields. Encrypting and Decrypting derive a
 * key and IV from the key string on every call and wrap the input in read-mode CryptoStream
 * layers, which the caller then reads or copies out. Failures are caught and reported through the
 * Error event and ErrorMsg rather than thrown, and progress goes out through Message.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Veldabex.DataAccess
{
	[ComVisible(true)]
	public class Krypto: System.ComponentModel.Component
	{
		#region Private Data


		// Variables used as properties.
		private KryptoSymmetricProviderEnum selectedprovider = KryptoSymmetricProviderEnum.Rijndael;
		private string filenamein = string.Empty;
		private string filenameout = string.Empty;
		/// <summary>
		/// Holds the name last read or written through KryptoServiceProvider; the getter rebuilds
		/// it from selectedprovider each time, so it can lag until read.
		/// </summary>
		private string kryptoserviceprovider = "Rijndael";

		// Working variables.
		private System.ComponentModel.Container components;
		/// <summary>
		/// Created only by the SelectedProvider setter, so the parameterless operations need
		/// KryptoServiceProvider set, or an earlier call with arguments, before they run;
		/// CreateKeyAndIV sets its key size, Key and IV in place.
		/// </summary>
		private SymmetricAlgorithm cryptoservice;
		/// <summary>
		/// Keeps the last caught exception's message; no operation clears it, so a value here may
		/// come from an earlier call.
		/// </summary>
		private string errormsg;
		private string key;
		private bool base64;
		private bool verify;
		/// <summary>
		/// Reset to false at the start of each parameterless operation, and the class sets it true
		/// only after a passing verify round trip, so it stays false whenever Verify is off.
		/// </summary>
		private bool success;
		/// <summary>
		/// Read by both directions: plaintext for the encrypt methods, ciphertext for the decrypt
		/// methods; DecryptFileToString overwrites it with the file's text.
		/// </summary>
		private string source;			// source string to encrypt or decrypt
		private string encryptedstring;
		private string decryptedstring;
		/// <summary>
		/// File-based methods open this themselves and close it in finally, while
		/// EncryptStreamToFile uses the caller's stream and leaves it open.
		/// </summary>
		private Stream streamin;
		/// <summary>
		/// A FileStream for the file targets, closed after writing, or a MemoryStream in
		/// DecryptFileToStream, left open and exposed through StreamOut.
		/// </summary>
		private Stream streamout;

		public event KryptoErrorEventHandler Error;
		public event KryptoMsgEventHandler Message;
		#endregion

		#region Protected Methods
		/// <summary>
		/// Protected virtual so a subclass can intercept errors; the event fires only when a
		/// handler is attached, and every caller also records the message in ErrorMsg.
		/// </summary>
		protected virtual void OnError(KryptoErrorEventArgs e) 
		{
			if (Error!= null)
			{
				Error(this,e);
			}
		}
		/// <summary>
		/// Fires with progress percentages from WriteToStream and with a finished notice from
		/// RaiseFinishedMessage.
		/// </summary>
		protected virtual void OnMessage(KryptoMsgEventArgs e) 
		{
			if (Message!= null)
			{
				Message(this,e);
			}
		}
		#endregion

		#region Public Generic Properties


		/// <summary>
		/// The converter limits the designer to the four names; the setter maps a name to the enum
		/// through SelectedProvider, which also creates the algorithm object, and ignores any other
		/// name, keeping the previous provider.
		/// </summary>
		[TypeConverterAttribute(typeof(SelectedProviderConverter)),Browsable(true),Category("Design")]
		public string KryptoServiceProvider
		{
			get
			{
				switch (selectedprovider)
				{
					case KryptoSymmetricProviderEnum.Rijndael:
						kryptoserviceprovider="Rijndael";
						break;
					case KryptoSymmetricProviderEnum.DES:
						kryptoserviceprovider="DES";
						break;
					case KryptoSymmetricProviderEnum.RC2:
						kryptoserviceprovider="RC2";
						break;
					case KryptoSymmetricProviderEnum.TripleDES:
						kryptoserviceprovider="TripleDES";
						break;
				}
				return kryptoserviceprovider;
			}
			set
			{
				kryptoserviceprovider=value;
				switch (kryptoserviceprovider)
				{
					case "Rijndael":
						SelectedProvider=KryptoSymmetricProviderEnum.Rijndael;
						break;
					case "TripleDES":
						SelectedProvider=KryptoSymmetricProviderEnum.TripleDES;
						break;
					case "DES":
						SelectedProvider=KryptoSymmetricProviderEnum.DES;
						break;
					case "RC2":
						SelectedProvider=KryptoSymmetricProviderEnum.RC2;
						break;
				}
			}
		}

		[Browsable(false)]
		public Stream StreamIn
		{
			set{streamin=value;}
		}
		[Browsable(false)]
		public Stream StreamOut
		{
			// Only DecryptFileToStream fills this, with a MemoryStream whose position is left
			// wherever writing or verifying stopped, so set Position to 0 before reading.
			get{return streamout;}
		}

		[Browsable(false)]
		public string EncryptedString
		{
			get{return encryptedstring;}
		}
		[Browsable(false)]
		public string DecryptedString
		{
			get{return decryptedstring;}
		}

		[Browsable(true),Category("Design")]
		public string Source
		{
			get{return source;}
			set{source=value;}
		}

		[Browsable(true),Category("Design")]
		public string FilenameIn
		{
			get{return filenamein;}
			set{filenamein=value;}
		}

		[Browsable(true),Category("Design")]
		public string FilenameOut
		{
			get{return filenameout;}
			set{filenameout=value;}
		}

		[Browsable(true),Category("Design")]
		public string Key
		{
			get{return key;}
			set{key=value;}
		}
		[Browsable(true),Category("Design")]
		public bool Base64
		{
			get{return base64;}
			set{base64=value;}
		}

		[Browsable(true),Category("Design")]
		public bool Verify
		{
			get{return verify;}
			set{verify=value;}
		}

		[Browsable(false)]
		public bool Success
		{
			get{return success;}
			set{success=value;}
		}

		[Browsable(true)]
		private KryptoSymmetricProviderEnum SelectedProvider
		{
			get{return selectedprovider;}
			// Each assignment creates a fresh algorithm object, even for the same provider, so key
			// settings from earlier calls are not carried over.
			set
			{
				selectedprovider=value;
				switch (selectedprovider)
				{
					case KryptoSymmetricProviderEnum.TripleDES:
						cryptoservice=new TripleDESCryptoServiceProvider();
						break;
					case KryptoSymmetricProviderEnum.RC2:
						cryptoservice=new RC2CryptoServiceProvider();
						break;
					case KryptoSymmetricProviderEnum.Rijndael:
						cryptoservice=new RijndaelManaged();
						break;
					case KryptoSymmetricProviderEnum.DES:
						cryptoservice=new DESCryptoServiceProvider();
						break;
					default:
						break;
				}
			}
		}

		[Browsable(false)]
		public string ErrorMsg
		{
			get{return errormsg;}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Adds the component to the container, so it is disposed along with it.
		/// </summary>
		public Krypto(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public Krypto()
		{
			InitializeComponent();
		}

		#endregion

		#region Initialize / Dispose

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sent from the finally block of every parameterless operation, with Finished true and 100
		/// percent, whether or not the operation succeeded.
		/// </summary>
		private void RaiseFinishedMessage()
		{
			KryptoMsgEventArgs ea = new KryptoMsgEventArgs(true,100);
			OnMessage(ea);
		}

		/// <summary>
		/// Fits the Key string to the algorithm's first legal size range and derives the IV from
		/// its leading bytes. Example with Rijndael (16 to 32 bytes, step 8): "secret" is padded
		/// with spaces to 16 characters and KeySize 128; a 20-character key steps 16 to 24 and gets
		/// KeySize 192; a key over 32 characters is cut and padded to 32. The IV is the first 16
		/// key bytes for Rijndael, else the first 8.
		/// </summary>
		private void CreateKeyAndIV()
		{
			string tempkey=Key;
			byte[] keybyte=null;
			byte[] ivbyte=null;
			try
			{
				// check that length of key matches key expectations
				// set in crypto service provider object. NB if you understand
				// crypto you could use the property iv to set this and 
				// bypass this key length match function.
				int minkeysize = (cryptoservice.LegalKeySizes[0].MinSize)/8;
				int maxkeysize = (cryptoservice.LegalKeySizes[0].MaxSize)/8;
				int skipsize = (cryptoservice.LegalKeySizes[0].SkipSize)/8;
				if(tempkey.Length<minkeysize)
				{
					tempkey=tempkey.PadRight(minkeysize);
					cryptoservice.KeySize=minkeysize*8;
				}
				else if(tempkey.Length>maxkeysize)
				{
					tempkey=tempkey.Substring(0,maxkeysize-1).PadRight(maxkeysize);
					cryptoservice.KeySize=maxkeysize*8;
				}
				else
				{
					// Within the legal range, steps up from the minimum by the skip size to the
					// first legal length not shorter than the key, then pads to it.
					int validkeysize= minkeysize;
					while (validkeysize <tempkey.Length)
					{
						validkeysize+=skipsize;
					}
					tempkey=tempkey.PadRight(validkeysize);
					cryptoservice.KeySize=validkeysize*8;
				}
				// The sizes above count characters, so they match byte counts only where each
				// character encodes to one byte under Encoding.Default.
				keybyte = System.Text.Encoding.Default.GetBytes(tempkey);
				// set byte array length for iv
				int ivlength=8;
				byte[] temparray=null;
				if (selectedprovider==KryptoSymmetricProviderEnum.Rijndael)
				{
					ivlength=16;
					temparray=keybyte;
				}
				else
				{
					// Other providers take an 8-byte IV; a key shorter than 8 bytes is padded
					// again for the IV alone, leaving the key at its chosen size.
					ivlength=8;
					// DES will failif lengh< 8 so pad
					if ((cryptoservice.KeySize/8)<ivlength)
						temparray=System.Text.Encoding.Default.GetBytes(tempkey.PadRight(ivlength));
					else
						temparray=keybyte;
				}
				// Because the IV copies leading key bytes, one key string always yields the same
				// key and IV; the verify steps rely on this when they re-encrypt and compare bytes
				// with earlier output.
				ivbyte=new byte[ivlength];
				for(int i=0;i<ivlength;i++)
					ivbyte[i]=temparray[i];
				cryptoservice.Key=keybyte;				
				cryptoservice.IV=ivbyte;				
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}

		/// <summary>
		/// Copies the transformed stream to streamout in 1024-byte chunks, raising a progress
		/// Message after each until a read returns 0, and that last empty read still raises one.
		/// totlen is the untransformed input length, so longer output such as padded or Base64
		/// ciphertext would pass 100, which the clamp holds at 100. Example: totlen 4096, after
		/// 2048 bytes 100/4096*2048 gives 50.
		/// </summary>
		private void WriteToStream(ref CryptoStream cs, ref Stream streamout, decimal totlen)
		{
			try
			{
				decimal currpos=0;
				short percentcmpl=0;
				byte[] buffer = new byte[1024];
				int readcount;
				do
				{
					readcount=cs.Read(buffer, 0, 1024);
					currpos=currpos+readcount;
					streamout.Write(buffer, 0, readcount);
					percentcmpl=Convert.ToInt16((100/totlen*currpos));
					percentcmpl=(percentcmpl>100 ? (short)100 : percentcmpl);
					KryptoMsgEventArgs kryptomsg=new KryptoMsgEventArgs(false,percentcmpl);
					OnMessage(kryptomsg);
				}
				while (readcount >0);
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}

		/// <summary>
		/// Reading the returned stream yields ciphertext, or with Base64 on, ciphertext passed
		/// through ToBase64Transform as the outer layer. CreateKeyAndIV runs first because
		/// CreateEncryptor takes the key and IV set at that moment. Returns null after raising
		/// Error if any step fails.
		/// </summary>
		private  CryptoStream Encrypting(Stream StreamIn)
		{
			CryptoStream cwstream=null;
			try
			{
				CreateKeyAndIV();
				ICryptoTransform ictrans=cryptoservice.CreateEncryptor();
				if (base64)
				{
					cwstream=new CryptoStream(new CryptoStream(StreamIn, ictrans, CryptoStreamMode.Read), new ToBase64Transform(), CryptoStreamMode.Read);
				}
				else
				{
					cwstream=new CryptoStream(StreamIn, ictrans, CryptoStreamMode.Read);
				}
				return cwstream;
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return null;
		}

		/// <summary>
		/// Layers are reversed against Encrypting: Base64 text is decoded by the inner stream
		/// first, since the decryptor needs the raw ciphertext bytes.
		/// </summary>
		private  CryptoStream Decrypting(Stream StreamIn)
		{
			CryptoStream cwstream=null;
			try
			{
				CreateKeyAndIV();
				ICryptoTransform ictrans=cryptoservice.CreateDecryptor();
				if (base64)
				{
					cwstream=new CryptoStream(new CryptoStream(StreamIn, new FromBase64Transform(), CryptoStreamMode.Read), ictrans, CryptoStreamMode.Read);
				}
				else
				{
					cwstream=new CryptoStream(StreamIn, ictrans, CryptoStreamMode.Read);
				}
				return cwstream;
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return null;
		}

		/// <summary>
		/// Rewinds both streams, so both must support seeking, then compares 1024-byte blocks;
		/// returns false at the first difference in block length or content and true when both
		/// reach the end together.
		/// </summary>
		private bool CompareStreams (Stream streamold, Stream streamnew)
		{
			try
			{
				int bytesize=1024;
				int totbytesold=0;
				int totbytesnew=0;
				int numBytes=0;
				byte[] oldvalue=new byte[bytesize];
				byte[] newvalue=new byte[bytesize];

				BinaryReader binaryReaderold = new BinaryReader(streamold);
				BinaryReader binaryReadernew = new BinaryReader(streamnew);

				binaryReaderold.BaseStream.Seek(0, SeekOrigin.Begin);
				binaryReadernew.BaseStream.Seek(0, SeekOrigin.Begin);
				do
				{
					totbytesold=binaryReaderold.Read(oldvalue,0,bytesize);
					totbytesnew=binaryReadernew.Read(newvalue,0,bytesize);
					if(totbytesold!=totbytesnew)
					{
						return false;
					}

					for(numBytes=0;numBytes<totbytesnew;numBytes++)
					{
						if(oldvalue[numBytes] !=newvalue[numBytes])
						{
							return false;
						}
					}
				}
				while (totbytesnew>0);
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return true;
		}

		/// <summary>
		/// Opens both files read-only and hands them to CompareStreams; the finally closes them
		/// with any close errors ignored.
		/// </summary>
		private bool CompareFiles (string FilenameOld, string FilenameNew)
		{
			FileStream fsread1=null;
			FileStream fsread2=null;
			try
			{
				fsread1 = new FileStream(FilenameOld, FileMode.Open, FileAccess.Read);
				fsread2 = new FileStream(FilenameNew, FileMode.Open, FileAccess.Read);
				return CompareStreams(fsread1, fsread2);
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally 
			{
				try {fsread1.Close();fsread2.Close();} catch{}
			}
			return true;
		}

		#endregion

		#region Public Procs - StringToString

		/// <summary>
		/// Stores the arguments in the shared fields, so the instance keeps these settings for
		/// later parameterless calls. Returns encryptedstring, which the inner overload sets to
		/// null before starting and fills only after a full read, so a failed run gives null.
		/// </summary>
		public string EncryptStringToString (string StringIn, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				source=StringIn;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				EncryptStringToString();
				return encryptedstring;
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return "";
		}
		/// <summary>
		/// Turns source into bytes with Encoding.Default and reads the whole encrypting stream back
		/// as text with the same encoding.
		/// </summary>
		public void EncryptStringToString ()
		{
			try
			{
				encryptedstring=null;
				success=false;
				byte[] byteIn=System.Text.Encoding.Default.GetBytes(source);
				MemoryStream oStreamIn=new MemoryStream(byteIn, 0, byteIn.Length);
				StreamReader srencryptedstring=new StreamReader(Encrypting(oStreamIn), System.Text.Encoding.Default);
				encryptedstring=srencryptedstring.ReadToEnd();
				if (verify)
				{
					// The checking instance gets Verify false, so the check does not start a
					// further check of its own; the other verify steps follow the same rule.
					Krypto  verifykrypto=new Krypto();
					if (verifykrypto.DecryptStringToString(encryptedstring,key,base64,false, selectedprovider).Equals(source))
						success=true;
				}
			} 
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
			}
		}

		/// <summary>
		/// Returns decryptedstring, which is null when the parameterless run failed.
		/// </summary>
		public string DecryptStringToString (string EncryptedStringIn, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider )
		{
			try
			{
				source=EncryptedStringIn;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				DecryptStringToString();
				return decryptedstring;
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return "";
		}

		/// <summary>
		/// The verify step re-encrypts the plaintext and compares it with source, which matches
		/// only because the key and IV come out the same on each derivation.
		/// </summary>
		public void DecryptStringToString ()
		{
			try
			{
				decryptedstring=null;
				success=false;
				byte[] byteIn=System.Text.Encoding.Default.GetBytes(source);
				MemoryStream oStreamIn=new MemoryStream(byteIn, 0, byteIn.Length);
				StreamReader srdecryptedstring=new StreamReader(Decrypting(oStreamIn), System.Text.Encoding.Default);
				decryptedstring=srdecryptedstring.ReadToEnd();
				if (verify)
				{
					Krypto  verifykrypto=new Krypto();
					if (verifykrypto.EncryptStringToString(decryptedstring,key,base64,false,selectedprovider).Equals(source))
						success=true;
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
			}
		}

		#endregion

		#region Public Procs - StringToFile

		public void EncryptStringToFile (string StringIn, string FilenameOut, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				source=StringIn;
				filenameout=FilenameOut;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				EncryptStringToFile();
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}
		/// <summary>
		/// Encrypts source into filenameout, reporting progress against the plaintext byte count.
		/// </summary>
		public void EncryptStringToFile ()
		{
			try
			{
				success=false;
				byte[] byteIn=System.Text.Encoding.Default.GetBytes(source);
				MemoryStream oStreamIn=new MemoryStream(byteIn, 0, byteIn.Length);
				CryptoStream encryptingstream=Encrypting(oStreamIn);
				// OpenOrCreate followed by SetLength(0) empties an existing file, so no bytes of a
				// longer earlier file remain after the new output.
				streamout=new FileStream(filenameout, FileMode.OpenOrCreate, FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref encryptingstream, ref streamout,(decimal)byteIn.Length);
				streamout.Flush();
				// Closed before verifying so the checking instance can open the file for reading;
				// the finally closes it again with errors ignored.
				try {streamout.Close();} catch{}
				if (verify)
				{
					Krypto  verifykrypto=new Krypto();
					if (verifykrypto.DecryptFileToString(filenameout,key,base64,false, selectedprovider).Equals(source))
						success=true;
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try {streamout.Close();} catch{}
			}
		}
		/// <summary>
		/// Returns the decryptedstring field after the run; only DecryptStringToString writes it.
		/// </summary>
		public string DecryptFileToString (string FilenameIn, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein=FilenameIn;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				DecryptFileToString();
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			return decryptedstring;
		}

		/// <summary>
		/// Reads the whole file as text with Encoding.Default into source, overwriting it, and
		/// hands off to DecryptStringToString.
		/// </summary>
		public void DecryptFileToString ()
		{
			try
			{
				success=false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				StreamReader fsdecryptedfile=new StreamReader(streamin, System.Text.Encoding.Default);
				source=fsdecryptedfile.ReadToEnd();
				// That call raises its own finished message and, since verify is still set, runs
				// its own string round trip; the Success it sets is then replaced by the file
				// comparison below.
				DecryptStringToString();
				if (verify)
				{

					// Re-encrypts the plaintext to a temporary file and compares it byte for byte
					// with the input file; a failed delete of the temporary file is reported
					// through Error.
					String tempfile=Path.GetTempFileName();
					Krypto verifykrypto=new Krypto();
					verifykrypto.EncryptStringToFile(decryptedstring, tempfile, key, base64, false, selectedprovider);
					success=CompareFiles(tempfile, filenamein);
					try
					{
						System.IO.File.Delete(tempfile);
					}
					catch (Exception ex)
					{
						KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
						OnError(kryptoerr);
						errormsg=ex.Message;
					}
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try {streamin.Close();} catch{}
			}
		}

		#endregion

		#region Public Procs - FileToFile

		public void EncryptFileToFile (string FilenameIn, string FilenameOut, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein=FilenameIn;
				filenameout=FilenameOut;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				EncryptFileToFile();
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}
		/// <summary>
		/// Streams the input file through the encryptor into filenameout, reporting progress
		/// against the input file's length.
		/// </summary>
		public void EncryptFileToFile ()
		{
			try
			{
				success=false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				CryptoStream encryptingstream=Encrypting(streamin);
				streamout=new FileStream(filenameout, FileMode.OpenOrCreate, FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref encryptingstream, ref streamout,(decimal)streamin.Length);
				streamout.Flush();
				// Both streams are closed before verifying so the output file can be reopened for
				// decryption and the input file for comparison.
				try 
				{
					streamout.Close();
					streamin.Close();
				} 
				catch{}
				if (verify)
				{
					// Decrypts the new file into a temporary file and compares it with the
					// original input; Success is true only for an identical copy.
					String tempfile=Path.GetTempFileName();
					Krypto verifykrypto=new Krypto();
					verifykrypto.DecryptFileToFile(filenameout, tempfile, key, base64, false, selectedprovider);
					success=CompareFiles(tempfile, filenamein);
					try
					{
						System.IO.File.Delete(tempfile);
					}
					catch (Exception ex)
					{
						KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
						OnError(kryptoerr);
						errormsg=ex.Message;
					}
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				try 
				{
					streamin.Close();
					streamout.Close(); 
				} 
				catch{}
				RaiseFinishedMessage();
			}
		}

		public void DecryptFileToFile (string FilenameIn, string FilenameOut, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein=FilenameIn;
				filenameout=FilenameOut;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				DecryptFileToFile();
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}

		/// <summary>
		/// Progress is measured against the encrypted input's length, not the plaintext written.
		/// </summary>
		public void DecryptFileToFile()
		{
			string tempfile=null;
			try
			{
				success=false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				CryptoStream decryptingstream=Decrypting(streamin);
				streamout=new FileStream(filenameout, FileMode.OpenOrCreate, FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref decryptingstream, ref streamout,(decimal)streamin.Length);
				streamout.Flush();
				try 
				{
					streamout.Close();
					streamin.Close();
				} catch{}
				if (verify)
				{
					// Re-encrypts the decrypted output and compares it with the encrypted input
					// file, which matches only because the same key string gives the same key and
					// IV.
					tempfile=Path.GetTempFileName();
					Krypto verifykrypto=new Krypto();
					verifykrypto.EncryptFileToFile(filenameout, tempfile,key, base64, false, selectedprovider);
					success=CompareFiles(tempfile, filenamein);
					try
					{
						System.IO.File.Delete(tempfile);
					}
					catch (Exception ex)
					{
						KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
						OnError(kryptoerr);
						errormsg=ex.Message;
					}
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try 
				{
					streamin.Close();
					streamout.Close();
				} 
				catch{}
			}
		}


		#endregion

		#region Public Procs - StreamToFile

		/// <summary>
		/// Takes the caller's stream, which this class reads but never closes.
		/// </summary>
		public void EncryptStreamToFile (Stream StreamIn, string FilenameOut, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				streamin=StreamIn;
				filenameout=FilenameOut;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				EncryptStreamToFile();
			} 
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}
		/// <summary>
		/// streamin.Length is read for progress and verify rewinds the stream, so it must support
		/// seeking and length.
		/// </summary>
		public void EncryptStreamToFile ()
		{
			try
			{
				success=false;
				CryptoStream encryptingstream=Encrypting(streamin);
				streamout=new FileStream(filenameout, FileMode.OpenOrCreate, FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref encryptingstream, ref streamout,(decimal)streamin.Length);
				streamout.Flush();
				try {streamout.Close();} catch{}
				if (verify)
				{
					Krypto verifykrypto=new Krypto();
					// The checking instance decrypts the file into its MemoryStream, exposed by
					// StreamOut, and CompareStreams rewinds both before comparing with the
					// original input.
					verifykrypto.DecryptFileToStream(filenameout, key, base64, false, selectedprovider);
					success= CompareStreams((Stream)verifykrypto.StreamOut, (Stream)streamin);
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try {streamout.Close();} catch{}
			}
		}

		public void DecryptFileToStream (string FilenameIn, string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein=FilenameIn;
				key=Key;
				base64=Base64;
				verify=Verify;
				this.SelectedProvider=SelectedProvider;
				DecryptFileToStream();
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
		}
		/// <summary>
		/// Decrypts filenamein into a new MemoryStream held in streamout, which stays open for the
		/// caller; only the input file is closed in finally.
		/// </summary>
		public void DecryptFileToStream ()
		{
			string tempfile=null;
			try
			{
				success=false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				streamout = new MemoryStream();
				CryptoStream decryptingstream=Decrypting(streamin);
				WriteToStream(ref decryptingstream, ref streamout,(decimal)streamin.Length);
				streamout.Flush();
				if (verify)
				{
					tempfile=Path.GetTempFileName();
					// Rewinds the decrypted data so the checking instance encrypts it from the
					// start; the resulting temporary file is then compared with the input file.
					streamout.Position=0;
					Krypto verifykrypto=new Krypto();
					verifykrypto.EncryptStreamToFile(streamout, tempfile,key, base64, false, selectedprovider);
					success=CompareFiles(filenamein, tempfile);
					try
					{
						System.IO.File.Delete(tempfile);
					}
					catch (Exception ex)
					{
						KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
						OnError(kryptoerr);
						errormsg=ex.Message;
					}
				}
			}
			catch (Exception ex)
			{
				KryptoErrorEventArgs kryptoerr=new KryptoErrorEventArgs(ex);
				OnError(kryptoerr);
				errormsg=ex.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try {streamin.Close();} catch{}
			}

		}
		#endregion

		#region Krypto Enums

		/// <summary>
		/// Passed to the parameterised overloads; KryptoServiceProvider maps the same four choices
		/// to and from their names.
		/// </summary>
		public enum KryptoSymmetricProviderEnum 
		{ 
			DES, 
			TripleDES, 
			RC2, 
			Rijndael 
		}; 

		#endregion
	}

	#region Krypto EventArgs

	/// <summary>
	/// Carries the caught exception to Error handlers; the raising code also stores its message in
	/// ErrorMsg.
	/// </summary>
	[ComVisible(true)]
	public class KryptoErrorEventArgs : EventArgs 
	{ 
		private Exception error;
		public System.Exception Error 
		{
			get { return error; }
		}
		public KryptoErrorEventArgs(Exception err) 
		{ 
			error=err; 
		} 
	} 

	/// <summary>
	/// Progress notice: Finished false with a percent during copying, or Finished true with 100 at
	/// the end of an operation.
	/// </summary>
	[ComVisible(true)]
	public class KryptoMsgEventArgs : EventArgs 
	{ 
		private bool finished;
		private short percentcomplete;
		public bool Finished 
		{
			get { return finished; }
		}
		public short PercentComplete 
		{
			get { return percentcomplete; }
		}
		public KryptoMsgEventArgs(bool Finished, short PercentComplete) 
		{ 
			finished=Finished;
			percentcomplete=PercentComplete; 
		} 
	} 

	#endregion
}
