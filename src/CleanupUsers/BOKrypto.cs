/*
 * Encrypts and decrypts strings, files and streams with DES, TripleDES, RC2 or Rijndael, deriving
 * both key and IV from one text key. Each public operation comes as an overload that copies its
 * arguments into shared fields and then calls a parameterless form that works only from those
 * fields. The parameterless forms wrap the input in a read-mode CryptoStream from Encrypting or
 * Decrypting, optionally chained with a Base64 transform, and copy the result out, with
 * WriteToStream raising progress Message events. Errors are caught, reported through the Error
 * event and ErrorMsg, and not rethrown. With Verify on, a second instance runs the reverse
 * operation and Success is set from the comparison.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace CleanupUsers
{
	/// <summary>
	/// Symmetric encryption component for strings, files and streams.
	/// </summary>
	public class BOKrypto : System.ComponentModel.Component
	{
		private string filenamein = string.Empty;
		private string filenameout = string.Empty;
		/// <summary>
		/// The enum starts at Rijndael, but cryptoservice stays null until the SelectedProvider
		/// setter runs. A parameterless operation therefore needs KryptoServiceProvider assigned or
		/// an overload called first; otherwise CreateKeyAndIV fails and reports the error.
		/// </summary>
		private KryptoSymmetricProviderEnum selectedprovider = KryptoSymmetricProviderEnum.Rijndael;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Cached provider name; the KryptoServiceProvider getter rebuilds it from selectedprovider
		/// on every read.
		/// </summary>
		private string kryptoserviceprovider = "Rijndael";
		/// <summary>
		/// Algorithm instance whose Key and IV CreateKeyAndIV overwrites before each transform is
		/// created; it is replaced by a new instance whenever SelectedProvider is assigned a known
		/// value.
		/// </summary>
		private SymmetricAlgorithm cryptoservice;
		/// <summary>
		/// Message of the most recent caught exception. No operation clears it, so it may still
		/// hold text from an earlier call.
		/// </summary>
		private string errormsg;
		
		private string key;
		private bool base64;
		private bool verify;
		/// <summary>
		/// Reset to false at the start of each parameterless operation and set true only by a
		/// passing verify step, so it stays false whenever Verify is off.
		/// </summary>
		private bool success;

		private string source;
		private string encryptedstring;
		private string decryptedstring;

		private Stream streamin;
		private Stream streamout;

		public BOKrypto(IContainer container)
		{
			// Adding the component to the container lets the designer host dispose it together
			// with the form's other components.
			container.Add(this);
			InitializeComponent();
		}

		public BOKrypto(): base()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#region Events and EventArgs

		public event KryptoErrorEventHandler Error;
		public event KryptoMsgEventHandler Message;

		protected virtual void OnError(KryptoErrorEventArgs e)
		{
			// Both raisers do nothing when no handler is attached; errors are then visible only
			// through ErrorMsg.
			if (Error != null)
				Error(this, e);
		}

		protected virtual void OnMessage(KryptoMsgEventArgs e)
		{
			if (Message != null)
				Message(this, e);
		}

		/// <summary>
		/// Let the user know it's finished and that 
		/// the progress bar should be closed
		/// </summary>
		private void RaiseFinishedMessage()
		{
			// Finished is true with 100 percent. Every parameterless operation raises this from
			// its finally block, including after a failure.
			KryptoMsgEventArgs evt = new KryptoMsgEventArgs(true, 100);
			OnMessage(evt);
		}

		#endregion

		#region Properties

        [System.ComponentModel.TypeConverter(typeof(SelectedProviderConverter))]
		[Browsable(true)]
		[Category("Design")]
		public string KryptoServiceProvider
		{
			get
			{
				// The getter ignores the stored string and maps the enum back to its name, so an
				// unrecognized name given to the setter reads back as the current provider.
				switch (selectedprovider)
				{
					case KryptoSymmetricProviderEnum.Rijndael:
						kryptoserviceprovider = "Rijndael";
						break;
					case KryptoSymmetricProviderEnum.DES:
						kryptoserviceprovider = "DES";
						break;
					case KryptoSymmetricProviderEnum.RC2:
						kryptoserviceprovider = "RC2";
						break;
					case KryptoSymmetricProviderEnum.TripleDES:
						kryptoserviceprovider = "TripleDES";
						break;
				}
				return kryptoserviceprovider; 
			}
			set
			{
				kryptoserviceprovider = value;
				// Names outside the four cases change only the cached string, and the previous
				// algorithm stays in use. A known name creates a fresh algorithm instance through
				// SelectedProvider.
				switch (kryptoserviceprovider)
				{
					case "Rijndael":
						SelectedProvider = KryptoSymmetricProviderEnum.Rijndael;
						break;
					case "TripleDES":
						SelectedProvider = KryptoSymmetricProviderEnum.TripleDES;
						break;
					case "DES":
						SelectedProvider = KryptoSymmetricProviderEnum.DES;
						break;
					case "RC2":
						SelectedProvider = KryptoSymmetricProviderEnum.RC2;
						break;
				}
			}
		}
		
		[Browsable(false)]
		public Stream StreamIn
		{
			// Used as input by the parameterless EncryptStreamToFile. The file-based operations
			// open their own input stream into the same field and overwrite it.
			set{streamin = value;}
		}

		[Browsable(false)]
		public Stream StreamOut
		{
			// After DecryptFileToStream this is an open MemoryStream positioned after the last
			// written byte, so readers must seek to 0 first. After the file-writing operations it
			// is a closed FileStream.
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

		[Browsable(true)]
		[Category("Design")]
		public string Source
		{
			get{return source;}
			set{source = value;}
		}

		[Browsable(true)]
		[Category("Design")]
		public string FilenameIn
		{
            get { 
				return filenamein;
			}
            set { filenamein = value; }
		}

		[Browsable(true)]
		[Category("Design")]
		public string FilenameOut
		{
            get { 
                return filenameout;
			}
            set { filenameout = value; }
		}

		[Browsable(true)]
		[Category("Design")]
		public string Key
		{
			get{return key;}
			set{key = value;}
		}

		[Browsable(true)]
		[Category("Design")]
		public bool Base64
		{
			get{return base64;}
			set{base64 = value;}
		}

		[Browsable(true)]
		[Category("Design")]
		public bool Verify
		{
			get{return verify;}
			set{verify = value;}
		}

		[Browsable(false)]
		public bool Success
		{
			get{return success;}
			set{success = value;}
		}


		#endregion

		#region Enumerations

		public enum KryptoSymmetricProviderEnum
		{
			DES,
			TripleDES,
			RC2,
			Rijndael
			
		}
		
		#endregion

		#region Functions and Procedures

		/// <summary>
		/// This is the only place cryptoservice is created; each assignment of a named value builds
		/// a new algorithm instance.
		/// </summary>
		[Browsable(true)]
		private KryptoSymmetricProviderEnum SelectedProvider
		{
			get{return selectedprovider;}
			set
			{
				selectedprovider = value;
				switch (selectedprovider)
				{
					case KryptoSymmetricProviderEnum.TripleDES:
						cryptoservice = new TripleDESCryptoServiceProvider();
						break;
					case KryptoSymmetricProviderEnum.RC2:
						cryptoservice = new RC2CryptoServiceProvider();
						break;
					case KryptoSymmetricProviderEnum.Rijndael:
						cryptoservice = new RijndaelManaged();
						break;
					case KryptoSymmetricProviderEnum.DES:
						cryptoservice = new DESCryptoServiceProvider();
						break;
					// Reached only for a value outside the four named members, such as a cast
					// integer; cryptoservice then keeps its previous instance.
					default:
						return;			
				}

			}
		}

		[Browsable(false)]
		public string ErrorMsg
		{
			get{return errormsg;}
		}

		/// <summary>
		/// Pads or sizes the text key to a legal key length of the current algorithm, uses its
		/// Encoding.Default bytes as the key, and copies the leading bytes into the IV. On failure
		/// it reports through Error and ErrorMsg without rethrowing, and callers still go on to
		/// create a transform.
		/// </summary>
		private void CreateKeyAndIV()
		{
			string tmpKey = key; //local variable
			byte[] bySalt = null;
			byte[] bytes = null;

			try
			{
				//Get the bounds
				int keyLenmin = cryptoservice.LegalKeySizes[0].MinSize/8;
				int keyLenmax = cryptoservice.LegalKeySizes[0].MaxSize/8;
				int keyLenskip = cryptoservice.LegalKeySizes[0].SkipSize/8;

				// A shorter key is padded with spaces up to the minimum length.
				if(tmpKey.Length < keyLenmin)
				{
					tmpKey = tmpKey.PadRight(keyLenmin);
					cryptoservice.KeySize = keyLenmin * 8;
				}
				else if (tmpKey.Length > keyLenmax)
				{
					tmpKey = tmpKey.Substring(0, keyLenmax - 1).PadRight(keyLenmax);
					cryptoservice.KeySize = keyLenmax * 8;
				}
				else 
				{
					// RijndaelManaged allows 128 to 256 bits in 64-bit steps, which is 16, 32 and
					// 8 here. An 18-character key lands in this branch: the loop raises 16 to 24,
					// the key is padded to 24 characters, and KeySize becomes 192. When min and
					// max are equal, as with DES at 8 bytes and a skip of 0, the loop never runs,
					// because longer keys already took the previous branch.
					while(tmpKey.Length > keyLenmin)
					{
						keyLenmin += keyLenskip;
					}
					tmpKey = tmpKey.PadRight(keyLenmin);
					cryptoservice.KeySize = keyLenmin * 8;
				}

				bySalt = System.Text.Encoding.Default.GetBytes(tmpKey);
				// Create the IV from the first bytes of the key

				int IVLen = 8; //initial value, works for TripleDES and DES
				byte[] extraBytes = null;
				if(selectedprovider == KryptoSymmetricProviderEnum.Rijndael)
				{
					// Rijndael has a 16-byte block, and after the sizing above its key text is at
					// least 16 characters, so the key bytes can fill the IV directly.
					IVLen = 16;
					extraBytes = bySalt;
				}
				else 
				{
					IVLen = 8;
					// RC2's legal range starts at 40 bits, so a 5 to 7 byte key is shorter than
					// the 8-byte IV. The padded text then supplies enough bytes for the copy
					// below.
					if(cryptoservice.KeySize/8 < IVLen)
					{
						extraBytes = System.Text.Encoding.Default.GetBytes(tmpKey.PadRight(IVLen));
					}
					else
					{
						extraBytes = bySalt;
					}
				}
				bytes = new byte[IVLen]; 
				
				// Only the first IVLen bytes are taken; for Rijndael the IV therefore equals the
				// first 16 key bytes.
				Array.Copy(extraBytes, bytes, IVLen);

				//Apply values
				cryptoservice.Key = bySalt;
				cryptoservice.IV = bytes;			
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt = new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}		
		}

		/// <summary>
		/// Copies the transformed stream to streamout in 1 KB blocks and raises a progress Message
		/// after each block. totlen is the length of the input before transformation, so padding or
		/// Base64 output can push the count above it, which is why the percentage is clamped to
		/// 100.
		/// </summary>
		private void WriteToStream(ref CryptoStream cs, 
			ref Stream streamout, decimal totlen)
		{
			try
			{
				short percentdone = 0;
				byte[] byteblock = new byte[1024];
				decimal totcount;
				totcount = 0;
				int btoread;
				do
				{
					// The loop ends only after a read returns 0, so the final pass writes nothing
					// but still raises one more progress message.
					btoread = cs.Read(byteblock, 0, 1024);
					totcount += btoread;
					streamout.Write(byteblock, 0, btoread);
					// With totlen 2048 and 1024 bytes read, 100 / 2048 * 1024 gives 50. A totlen
					// of 0 makes the decimal division throw after the first block is written, and
					// the catch reports it.
					percentdone = (short)Math.Round(100 / totlen * totcount);
					percentdone = percentdone > 100 ? (short)100 :percentdone;
					KryptoMsgEventArgs evt = 
						new KryptoMsgEventArgs(false, percentdone);
					OnMessage(evt);
				}while (btoread>0);
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt = new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
		}
		
		/// <summary>
		/// Returns a read-mode stream that encrypts StreamIn as it is read, or null if setup
		/// throws. With base64 on, the encrypting stream is wrapped in a ToBase64Transform stream,
		/// so reading yields the Base64 text of the ciphertext.
		/// </summary>
		private CryptoStream Encrypting(Stream StreamIn)
		{
			CryptoStream cryptostream = null;
			try
			{
				// Key and IV must be set before CreateEncryptor, which captures them into the
				// transform.
				CreateKeyAndIV();
				ICryptoTransform icryptotransform = cryptoservice.CreateEncryptor();
				if(base64) 
				{
					cryptostream = new CryptoStream(new CryptoStream(StreamIn, 
						icryptotransform, 
						CryptoStreamMode.Read), 
						new ToBase64Transform(), 
						CryptoStreamMode.Read);
				}
				else 
				{
					cryptostream = new CryptoStream(StreamIn, 
						icryptotransform, 
						CryptoStreamMode.Read);  
				}
				return cryptostream;
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt = new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;			
			}
			return null;

		}

		/// <summary>
		/// Mirrors Encrypting in reverse order: with base64 on, the input is first decoded from
		/// Base64 and then decrypted. It therefore reads what Encrypting produced with the same
		/// settings.
		/// </summary>
		private CryptoStream Decrypting(Stream StreamIn)
		{
			CryptoStream cryptostream = null;
			try
			{
				CreateKeyAndIV();
				ICryptoTransform icryptotransform = cryptoservice.CreateDecryptor();
				if(base64) 
				{
					cryptostream = new CryptoStream(new CryptoStream(StreamIn, 
						new FromBase64Transform(), 
						CryptoStreamMode.Read)
						, icryptotransform, CryptoStreamMode.Read);
				}
				else 
				{
					cryptostream = new CryptoStream(StreamIn, 
						icryptotransform, 
						CryptoStreamMode.Read);  
				}
				return cryptostream;
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt = new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;			
			}
			return null;

		}

		/// <summary>
		/// Compares two streams block by block from position 0 and returns false at the first
		/// differing read length or byte. Both streams must be seekable because of the Seek calls.
		/// </summary>
		private bool CompareStreams(Stream streamold, Stream streamnew)
		{
			try 
			{
				int bytesread = 1024;
				int read1 = 0;
				int read2 = 0;
				byte[] buffer1 = new byte[bytesread];
				byte[] buffer2 = new byte[bytesread];

				BinaryReader binreadold = new BinaryReader(streamold);
				BinaryReader binreadnew = new BinaryReader(streamnew);
				binreadold.BaseStream.Seek(0, SeekOrigin.Begin);
				binreadnew.BaseStream.Seek(0, SeekOrigin.Begin);
				// Reading continues only while full 1024-byte blocks come back; a shorter block
				// ends the comparison after it is checked.
				do
				{	//assume streams have the same length
					read1 = binreadold.Read(buffer1, 0, bytesread);
					read2 = binreadnew.Read(buffer2, 0, bytesread);
					if(read1 != read2) //ok!! unequal streams!!! dam...
					{
						return false;					
					}
					int cnt = 0;
					while(cnt < bytesread)
					{
						if(buffer1[cnt] != buffer2[cnt])
						{
							return false;
						}
						cnt ++;
					}
				}while(read1 == bytesread);
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			return true;
		}
		
		private bool CompareFiles(string FilenameOld, string FilenameNew)
		{
			FileStream fsOld = null;
			FileStream fsNew = null;
			try
			{
				//Read each file byte by byte and compare for deferences
				fsOld = new FileStream(FilenameOld,FileMode.Open,FileAccess.Read);
				fsNew = new FileStream(FilenameNew,FileMode.Open,FileAccess.Read);
				return CompareStreams(fsOld, fsNew);
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				// The empty catch also absorbs the error when either stream was never opened.
				try{fsOld.Close();fsNew.Close();}catch{}
			}
			return true;
		}
		#region Strings

		/// <summary>
		/// Copies the arguments into the shared fields and runs the parameterless form, so the
		/// values stay set for later parameterless calls.
		/// </summary>
		public string EncryptStringToString(string StringIn, string Key, 
			bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				source = StringIn;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				EncryptStringToString();
				// If encryption fails, the inner catch leaves encryptedstring null, and that null
				// is returned; "" comes only from a failure in this method itself.
				return encryptedstring;
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			return "";
		}


		public void EncryptStringToString()
		{
			try
			{
				encryptedstring = null;
				success = false;
				// The source text is turned into bytes with Encoding.Default, and the same
				// encoding turns the output back into text below.
				byte[] bytes = Encoding.Default.GetBytes(source);
				MemoryStream outstream = new MemoryStream(bytes, 0, bytes.Length);
				CryptoStream crst = Encrypting(outstream);
				StreamReader sr = new StreamReader(crst, Encoding.Default);
				encryptedstring = sr.ReadToEnd();
				//How about verify???
				if(verify)
				{
					// The checking instance gets verify false, so it does not start a check of its
					// own, which would otherwise recurse without end.
					BOKrypto crypt2 = new BOKrypto();
					string decrypted = crypt2.DecryptStringToString(encryptedstring, key, base64, false, selectedprovider);
					// Success reflects whether a fresh decryption returns exactly the source text.
					if(decrypted.Equals(source))
					{
						success = true;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
			}
		}

		public string DecryptStringToString(string EncryptedStringIn, string Key, 
			bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				source = EncryptedStringIn;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				DecryptStringToString();
				return decryptedstring;
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			return "";
		}

		/// <summary>
		/// Decrypts source the same way. With verify on, it re-encrypts the result and compares
		/// that with the input; this works because key and IV come only from the text key, so equal
		/// plaintext gives equal ciphertext.
		/// </summary>
		public void DecryptStringToString()
		{
			try
			{
				decryptedstring = null;
				success = false;
				byte[] bytes = Encoding.Default.GetBytes(source);
				MemoryStream outstream = new MemoryStream(bytes, 0, bytes.Length);
				CryptoStream crst = Decrypting(outstream);
				StreamReader sr = new StreamReader(crst, Encoding.Default);
				decryptedstring = sr.ReadToEnd();
				if(verify)
				{
					BOKrypto crypt2 = new BOKrypto();
					string encrypted = crypt2.EncryptStringToString(decryptedstring, key, base64, false, selectedprovider);
					if(encrypted.Equals(source))
					{
						success = true;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
			}
		}
		#endregion

		#region Strings to files

		public void EncryptStringToFile(string StringIn, string FilenameOut, 
			string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				source = StringIn;
				filenameout = FilenameOut;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				EncryptStringToFile();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
		}

		/// <summary>
		/// Same flow as the string version, but the ciphertext is streamed into filenameout, and
		/// progress is measured against the plaintext byte count.
		/// </summary>
		public void EncryptStringToFile()
		{
			try
			{
				success = false;
				byte[] bytes = Encoding.Default.GetBytes(source);
				MemoryStream outstream = new MemoryStream(bytes, 0, bytes.Length);
				CryptoStream crst = Encrypting(outstream);
				streamout = new FileStream(filenameout, FileMode.OpenOrCreate,  FileAccess.Write);
				// OpenOrCreate does not truncate, so SetLength(0) removes old content that a
				// shorter output would otherwise leave behind the new bytes.
				streamout.SetLength(0);
				WriteToStream(ref crst, ref streamout, bytes.Length);
				streamout.Flush();
				// Closing before the verify step frees the file for the checking instance, which
				// reopens it for reading.
				try{streamout.Close();}catch{}
				//How about verify???
				if(verify)
				{
					BOKrypto crypt2 = new BOKrypto();
					string decrypted = crypt2.DecryptFileToString(filenameout, key, base64, false, selectedprovider);
					if(decrypted.Equals(source))
					{
						success = true;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try{streamout.Close();}catch{}
			}
		}


		/// <summary>
		/// Returns the decryptedstring field even after a caught failure, so it can be null or a
		/// value from an earlier call.
		/// </summary>
		public string DecryptFileToString(string FilenameIn, string Key, 
			bool Base64, bool Verify ,KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein = FilenameIn;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				DecryptFileToString();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			return decryptedstring;
		}

		/// <summary>
		/// Reads the whole file as Encoding.Default text into source and delegates to
		/// DecryptStringToString. That call raises its own finished message and, with verify on,
		/// runs its own string check.
		/// </summary>
		public void DecryptFileToString()
		{
			try
			{
				success = false;											
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);				
				StreamReader sr = new StreamReader(streamin, Encoding.Default);
				source = sr.ReadToEnd();
				DecryptStringToString();
				//How about verify???
				if(verify)
				{
					// Re-encrypts the decrypted text into a temporary file and compares it byte
					// for byte with the encrypted input. This result replaces the success value
					// from the string check.
					string tempfile = System.IO.Path.GetTempFileName();
					//Encrypt decipherd string into file
					BOKrypto crypt2 = new BOKrypto();
					crypt2.EncryptStringToFile(decryptedstring, tempfile, key, base64, false, selectedprovider);
					//compare initial file with temp file
					success = CompareFiles(tempfile, filenamein);
					// A failed delete is reported but leaves success unchanged.
					try{System.IO.File.Delete(tempfile);}
					catch(Exception exc)
					{
						KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
						OnError(evt);
						errormsg = exc.Message;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try{streamin.Close();}catch{}
			}
		}

		#endregion 

		#region Files
		public void EncryptFileToFile(string FilenameIn, string FilenameOut, 
			string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein = FilenameIn;
				filenameout = FilenameOut;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				EncryptFileToFile();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
		}

		/// <summary>
		/// Streams the input file through the encryptor into filenameout, measuring progress
		/// against the input file length.
		/// </summary>
		public void EncryptFileToFile()
		{
			try
			{
				success = false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				CryptoStream crst = Encrypting(streamin);

				streamout = new FileStream(filenameout, FileMode.OpenOrCreate,  FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref crst, ref streamout, streamin.Length);
				streamout.Flush();

				// Both files are closed before the verify step so the checking instance can reopen
				// them.
				try{streamout.Close();streamin.Close();}catch{}
				
				//How about verify???
				if(verify)
				{
					// Verify decrypts the output into a temporary file and compares that with the
					// original input file.
					string tempfile = System.IO.Path.GetTempFileName();
					//decipher encrypted file into temp file
					BOKrypto crypt2 = new BOKrypto();
					crypt2.DecryptFileToFile(filenameout, tempfile, key, base64, false, selectedprovider);
					//compare initial file with temp file
					success = CompareFiles(tempfile, filenamein);
					try{System.IO.File.Delete(tempfile);}
					catch(Exception exc)
					{
						KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
						OnError(evt);
						errormsg = exc.Message;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				try{streamin.Close();streamout.Close();}catch{}
				RaiseFinishedMessage();
			}
		}


		public void DecryptFileToFile(string FilenameIn, string FilenameOut, 
			string Key , bool Base64, bool Verify, 
			KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein = FilenameIn;
				filenameout = FilenameOut;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				DecryptFileToFile();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
		}

		/// <summary>
		/// Decrypts filenamein into filenameout. Progress is measured against the encrypted file
		/// length, so the last percentage may stay below 100 until RaiseFinishedMessage.
		/// </summary>
		public void DecryptFileToFile()
		{
			string tempfile = null;
			try
			{
				success = false;							
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);				
				CryptoStream crst = Decrypting(streamin);
				streamout = new FileStream(filenameout, FileMode.OpenOrCreate,  FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref crst, ref streamout, streamin.Length);				
				streamout.Flush();
				try{streamout.Close();streamin.Close();}catch{}
				//How about verify???
				if(verify)
				{
					// Verify re-encrypts the decrypted file and compares the result with the
					// encrypted input, relying on the same key giving identical ciphertext.
					tempfile = System.IO.Path.GetTempFileName();
					//Encrypt decipherd file into temp file
					BOKrypto crypt2 = new BOKrypto();
					crypt2.EncryptFileToFile(filenameout, tempfile, key, base64, false, selectedprovider);
					//compare initial file with temp file
					success = CompareFiles(tempfile, filenamein);
					try{System.IO.File.Delete(tempfile);}
					catch(Exception exc)
					{
						KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
						OnError(evt);
						errormsg = exc.Message;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try{streamin.Close();streamout.Close();}catch{}
			}
		}
		#endregion

		#region Stream  to file
		public void EncryptStreamToFile(Stream StreamIn, string FilenameOut,
			string Key, bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				streamin = StreamIn;
				filenameout = FilenameOut;
				key = Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				EncryptStreamToFile();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
		}

		/// <summary>
		/// The input stream is never closed here, so it stays with the caller. It must report
		/// Length, and for verify it must also be seekable, because CompareStreams rewinds it.
		/// </summary>
		public void EncryptStreamToFile()
		{
			try
			{
				success = false;
				CryptoStream crst = Encrypting(streamin);
				streamout = new FileStream(filenameout, FileMode.OpenOrCreate,  FileAccess.Write);
				streamout.SetLength(0);
				WriteToStream(ref crst, ref streamout, streamin.Length);
				streamout.Flush();
				try{streamout.Close();}catch{}
				//How about verify???
				if(verify)
				{
					//decipher encrypted stream into stream out
					BOKrypto crypt2 = new BOKrypto();
					// Decrypts the written file into the checking instance's MemoryStream, which
					// is then compared from the start with the input stream.
					crypt2.DecryptFileToStream(filenameout, key, base64, false, selectedprovider);
					//compare initial stream with decrypted stream
					success = CompareStreams(crypt2.StreamOut, streamin);					 
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try{streamout.Close();}catch{}
			}
		}
		#endregion

		#region file to stream

		public void DecryptFileToStream(string FilenameIn, string Key, 
			bool Base64, bool Verify, KryptoSymmetricProviderEnum SelectedProvider)
		{
			try
			{
				filenamein = FilenameIn;
				key =  Key;
				base64 = Base64;
				verify = Verify;
				this.SelectedProvider = SelectedProvider;
				DecryptFileToStream();
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}

		}

		/// <summary>
		/// Decrypts filenamein into a new MemoryStream left in streamout for the caller to read
		/// through StreamOut; only the input file is closed.
		/// </summary>
		public void DecryptFileToStream()
		{
			try
			{
				success = false;
				streamin = new FileStream(filenamein, FileMode.Open, FileAccess.Read);
				streamout = new MemoryStream();
				CryptoStream crst = Decrypting(streamin);
				WriteToStream(ref crst, ref streamout, streamin.Length);
				streamout.Flush();
				//How about verify???
				if(verify)
				{
					string tempfile = System.IO.Path.GetTempFileName();
					// WriteToStream left the position at the end, so without rewinding the
					// re-encryption would read no data.
					streamout.Position = 0;
					//encrypt stream into tempfile
					BOKrypto crypt2 = new BOKrypto();
					crypt2.EncryptStreamToFile(streamout, tempfile, key, base64, false, selectedprovider);
					//compare initial file with temp file
					success = CompareFiles(filenamein, tempfile);
					try{System.IO.File.Delete(tempfile);}
					catch(Exception exc)
					{
						KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
						OnError(evt);
						errormsg = exc.Message;
					}
				}
			}
			catch(Exception exc)
			{
				KryptoErrorEventArgs evt= new KryptoErrorEventArgs(exc);
				OnError(evt);
				errormsg = exc.Message;
			}
			finally
			{
				RaiseFinishedMessage();
				try{streamin.Close();}catch{}
			}
		}
		#endregion
		#endregion


	}

	#region Event Arguments
	/// <summary>
	/// Carries the caught exception to Error handlers.
	/// </summary>
	public class KryptoErrorEventArgs : System.EventArgs
	{
		private System.Exception error;
		public System.Exception Error
		{
			get{return error;}
		}

		public KryptoErrorEventArgs(System.Exception err)
		{
			error = err;
		}
	}

	public class KryptoMsgEventArgs : System.EventArgs
	{
		/// <summary>
		/// True only in the message raised by RaiseFinishedMessage; progress messages from
		/// WriteToStream pass false.
		/// </summary>
		private bool finished;
		public bool Finished
		{
			get{return finished;}
		}

		private short percentcomplete;
		public short PercentComplete
		{
			get{return percentcomplete;}
		}
		
		public KryptoMsgEventArgs(bool Finished, short PercentComplete)
		{
			finished = Finished;
			percentcomplete = PercentComplete;
		}
	}
	#endregion

	#region Listbox Code

	/// <summary>
	/// This TypeConverter supplies the values for the 
	/// KryptoServiceProvider Property on PropGrid
	/// </summary>
	internal class SelectedProviderConverter : TypeConverter 
	{
	    // Set the values for the Property returned from Propgrid
		private static readonly StandardValuesCollection defaultsymprov = new StandardValuesCollection(new string[] {"DES", "RC2", "Rijndael", "TripleDES"});	
		// Indicates this supports a select list.
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true;
		}

		// Indicates the tools won't let the user type a non-specified value.
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			return true;
		}

		// Supplies the collection that will populate the select list.
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{
			// These names match the cases of the KryptoServiceProvider setter, so each choice
			// selects a provider.
			return defaultsymprov;
		}

	}
	#endregion


}
