/*
 * Keeps the door unit's settings in memory in one shared instance and exchanges them with the unit
 * as short text commands, each ended by a semicolon. A create method fills a command list, and
 * beginConfigSend writes its first entry. Each reply that arrives through the connection's read
 * event is parsed and stored, then answered by writing the next entry, so the list is walked one
 * command per reply. A one-shot two-second timer armed on each write reports ConnectAbort if no
 * reply comes, an ERROR reply reports BadKommand, and OnStatus reports progress, the end of the
 * list and a detected device. The device reply sets the version that decides whether light-relay
 * commands are added, so the device should be detected before a list is built.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace TuermanagerIII
{
	/// <summary>
	/// Klasse die die Türmangagersoftware Implementiert
	/// </summary>
	public sealed class TuerMangagerClass
	{
		/// <summary>
		/// Kommando zum Speichern der Konfiguration
		/// </summary>
		public const string  Kommando_SAVE = "SV";

		/// <summary>
		/// Kommando zum Speichern der Default Konfiguration
		/// </summary>
		public const string  Kommando_DEFAULT = "RD250;";

		/// <summary>
		/// Kommando um die Lesezeit einzustellen
		/// </summary>
		public const string  Kommando_ReadingtTime = "RT";

		/// <summary>
		/// Kommando um die Türöffnungsdauer einzustellen
		/// </summary>
		public const string  Kommando_DoorOpenTime = "OT";

		/// <summary>
		/// Kommando um den Türöffnen Code einzustellen
		/// </summary>
		public const string  Kommando_DoorCode = "DC";

		/// <summary>
		/// Kommando um die Telefonnummern für die Klingelfunktion einzustellen
		/// </summary>
		public const string  Kommando_BellNumber = "BN";

		/// <summary>
		/// Kommando um die Wahl Wartezeit einzustellen
		/// </summary>
		public const string  Kommando_WahlWaitTime = "MT";

		/// <summary>
		/// Kommando um die Pin für die Rufumleitung einzustellen
		/// </summary>
		public const string  Kommando_PinNumber = "PI";

		/// <summary>
		/// Kommando um die AKZ einzustellen
		/// </summary>
		public const string  Kommando_AKZNumber = "AK";

		/// <summary>
		/// Kommando um die AKZ auf der Komponente zu aktivieren / deaktivieren
		/// </summary>
		public const string  Kommando_UseAKZ = "UA";

		/// <summary>
		/// Kommando um das Türsystem zu wählen, ob Klingelsystem oder Ruffumeitung
		/// </summary>
		public const string  Kommando_UseSystem = "UI";

		/// <summary>
		/// Kommando um die Sprachausgabe zu aktivieren/ deaktivieren
		/// </summary>
		public const string  Kommando_SpeechQuit = "SQ";

		/// <summary>
		/// Kommando um die Sprachausgabe Zeitdauer einzustellen.
		/// </summary>
		public const string  Kommando_RefreshSpeechTime = "RS";

		/// <summary>
		/// Kommando um den Flash zu senden
		/// </summary>
		public const string  Kommando_FlashSign = "FL";

		/// <summary>
		/// Kommando um das freie Passwort einzustellen.
		/// </summary>
		public const string  Kommando_FreeSpeech = "FS";

		/// <summary>
		///  Kommando um die Software Version abzufragen
		/// </summary>
		public const string  Kommando_SWVersion = "VS";

		/// <summary>
		///  Kommando um die Hardware Version abzufragen
		/// </summary>
		public const string  Kommando_HWVersion = "VH";

		/// <summary>
		///  Kommando um den Devicenamen abzufragen
		/// </summary>
		public const string  Kommando_Device = "DE";

		/// <summary>
		/// Kommando um das Relais Licht einzustellen
		/// </summary>
		public const string  Kommando_LichtRelais = "LN";

		/// <summary>
		/// Konstante für die anzahl der Klingeltaster.
		/// </summary>
		public const byte MAX_KLINGELTASTER = 3;

		/// <summary>
		/// Konstante für die maximale Lesezeit.
		/// </summary>
		private const byte maxReadingTime = 4;

		/// <summary>
		/// Konstante für die minimale Lesezeit.
		/// </summary>
		private const byte minReadingTime = 0;

		/// <summary>
		/// Konstante für die maximale Türöffnungszeit.
		/// </summary>
		private const byte maxDoorOpenTime = 1;

		/// <summary>
		/// Konstante für die minimale Türöffnungszeit.
		/// </summary>
		private const byte minDoorOpenTime = 0;

		/// <summary>
		/// Konstante die maximale Wahlwartezeit.
		/// </summary>
		private const byte maxWahlWaitTime = 1;

		/// <summary>
		/// Konstante für die minimale Wahlwartezeit;
		/// </summary>
		private const byte minWahlWaitTime = 0;

		/// <summary>
		/// Enummeration für die Status 
		/// </summary>
		public enum Status
		{
			/// <summary>
			/// Sendet noch die nächste Kommandocodierung
			/// </summary>
			SendNextKommando			= 0,

			/// <summary>
			/// Es wurden alle codierungen gesendet.
			/// </summary>
			AllSend						= 1,

			/// <summary>
			/// Das Gerät wurde erkannt.
			/// </summary>
			DeviceIsDetected			= 2
		}

		/// <summary>
		/// Enummeration die die Errors definieren
		/// </summary>
		public enum  Errors
		{
			/// <summary>
			/// Keine Antwort vom Türmanager schon in der vorgesehen Zeit
			/// </summary>
			ConnectAbort				= 0,

			/// <summary>
			/// Ein Falsches kommando wurde aus Türmangager gesetzt.
			/// </summary>
			BadKommand					= 1
		}


		/// <summary>
		/// Stuktur die definiert in welcher Version der Türmanager vorliegt dh in welcher HW Version und in welcher SW Version.
		/// </summary>
		public struct  tVersion
		{
			/// <summary>
			/// Hauptversionsnummer
			/// </summary>
			public int first;

			/// <summary>
			/// Nebenversionsnummer
			/// </summary>
			public int second;

			/// <summary>
			/// Dritte stelle der Version
			/// </summary>
			public int three;
		}


		/// <summary>
		/// Die Variable enthält welche Version der Türmanager hat.
		/// </summary>
		private tVersion				m_Version			= new tVersion();

		/// <summary>
		/// Property für den Zugriff auf die Version der Türmanager .
		/// </summary>
		public tVersion Version 
		{ 
			// Returns a copy of the struct, so changing fields on the returned value leaves the
			// stored version as it was.
			get { return this.m_Version; }
		}

		/// <summary>
		/// Die Variable enthält die Lesezeit eines DTMF Sequenz.
		/// </summary>
		private byte 					m_ReadingTime		= 2;
		
		/// <summary>
		/// Die Variable enthält die Zeit in Sekunden wie lange die Tür geöffnet wird.
		/// </summary>
		private byte 					m_DoorOpenTime;


		/// <summary>
		/// Die Variable enthält den aktuellen Türöffnungscode
		/// </summary>
		private string					m_DoorCode			= "29";
				
		/// <summary>
		/// Die Variable enthält den vorhergehenden Türöffnungscode
		/// </summary>
		private string					m_oldDoorCode		="000";
				
		/// <summary>
		/// Telefonnumern die angerufen werden sollen wenn eine dell detectiert wurde.
		/// </summary>
		private string[] 				m_BellNumber		= new string[]{"21","22","23"};
		
		/// <summary>
		/// Flag für welche Glocke die AKZ Nummer mit angehängt werden soll.
		/// </summary>
		private bool[]					m_UseAKZ			= new bool[3];
		
		/// <summary>
		/// Telefonumnmer die für die AKZ benutzt wird.
		/// </summary>
		private string					m_AKZNumber			= string.Empty;
		
		/// <summary>
		/// Der Flashkommando bei einerRuferumleitung das an den User weitergesendet wird um eine Rückruffunktion zu ermöglichen.
		/// </summary>
		private string					m_FlashCode			= "**";
		
		/// <summary>
		/// Wartezeit für die Wahl einer Telefonnummer.
		/// </summary>
		private byte					m_WahlWaitTime;
		
		/// <summary>
		/// Der Pincode über den sich der gitgeteilte Benutzer der Türmanager sich authentifizieren muss.
		/// Nur das wählen von einer Pincode ist nicht ausreichend
		/// </summary>
		private string					m_SpeechQuitCode	= "99";
		
		/// <summary>
		/// Die Variable bestimmt innerhalb welcher Zeit ein Refresh ausgelöst
		/// werden soll, können während dieser zeit keine DTMF Signale detectiert werden wird es nicht neu gesprochen.
		/// </summary>
		private string					m_RefreshSpeechTime	= "88";
		
		/// <summary>
		/// Flag für wie der Türmanager aussehen soll ob Klingel oder Ruferumleitung.
		/// </summary>
		private byte					m_UseSystem;
		
		/// <summary>
		/// In dieser Variable ist der Hardware Version vom Türmanager gespeichert.
		/// </summary>
		private string					m_hwversion			= string.Empty;
		
		/// <summary>
		/// In dieser Variable ist der Software Version vom Türmanager gespeichert.
		/// </summary>
		private string					m_swversion			= string.Empty;
						
		/// <summary>
		/// Variable in der der Devicename gehalten wird.
		/// </summary>
		private string					m_device			= string.Empty;
				
		/// <summary>
		/// Variable auf die letzte bekannte Lichtcode liegt.
		/// Wird benötigt für den Reset Kommando.
		/// </summary>
		private string[]				m_oldLichtCode		= new string[]{"000","000","000"};
		
		/// <summary>
		/// Die Kommandocodes die nach extern gesendet werden um das Licht zu Schalten im DTMF modus
		/// </summary>
		private string[]				m_LichtCode			= new string[]{"41","40","42"};
		
		/// <summary>
		/// Flag das angibt ob es sich um die System oder Hausverwaltung Code eingabe handelt.
		/// </summary>		
		private bool					m_FreeSpeech		= false;

		/// <summary>
		/// Klassenvariable die verwendet wird um auf die Singleton instanz zuzugreifen
		/// </summary>
		private static TuerMangagerClass instance	= null;
		
		/// <summary>
		/// In dieser Variable werden die Kommandos gehalten welche im Türmanager gesettet
		/// oder gelesen werden können.
		/// </summary>
		private System.Collections.Generic.List<string> m_strSetKommando = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Synchronisationsvariable
		/// </summary>
		private static readonly object		padlock = new object();

		/// <summary>
		/// Resourcenmanager für die Integration aller Sprachen.
		/// </summary>
		private System.Resources.ResourceManager rm = new System.Resources.ResourceManager("TuermanagerIII.strressourcen",
            typeof(MainForm).Assembly);
		
		/// <summary>
		/// Der Timer der ein Verbindungstimout Anzeigt wenn der Türmanager auf unser Kommando nicht Antwortet.
		/// </summary>
		private System.Threading.Timer	ConnectionControlTimer;
		
		/// <summary>
		/// Zähler welche Kommando gerade gesendet wird, wird als Progressbar in der Form angezeigt.
		/// </summary>
		private int						m_sendingIndex		= 0;
		
		/// <summary>
		/// Flag welche Anzeigt ob grade auf eine Antwort gewartet wird.
		/// </summary>
		private bool					m_WaitForAnswer		= false;
		
		/// <summary>
		/// Variable selber für die antwort einlesung.
		/// </summary>
		private string					m_strAntwort		= string.Empty;
				
		/// <summary>
		/// Konstruktor der den Klassenkonstruktor verbirgt
		/// </summary>
		private TuerMangagerClass()
		{
		}
		/// <summary>
		/// Eventhandler für den Errorauslösenden Event
		/// </summary>
		public delegate void  OnErrorEventHandler(object sender, System.EventArgs e, TuerMangagerClass.Errors ECode, string strError);
		
		/// <summary>
		/// Backing delegate for OnError; the accessors below change it under a lock on this
		/// instance, and the raising code checks it for null before calling it.
		/// </summary>
		private OnErrorEventHandler m_OnError;
		
		/// <summary>
		/// Event das ein Error aufgetreten.
		/// </summary>
		public event OnErrorEventHandler OnError
		{
			add
			{
				lock (this)
				{
					// Delegate.Combine returns a new delegate, so the field is replaced rather
					// than changed, and combining with a null field simply yields value.
					this.m_OnError = (OnErrorEventHandler) System.Delegate.Combine(m_OnError, value);
				}
			}
			remove
			{
				lock (this)
				{
					// Delegate.Remove drops the last matching entry; when no handler is left the
					// field becomes null, which the raising code checks for.
					this.m_OnError = (OnErrorEventHandler) System.Delegate.Remove(m_OnError, value);
				}
			}
		}
		
		/// <summary>
		/// Eventhandler für den Statusveränderungseventtrigger.
		/// </summary>
		public delegate void  OnStatusEventHandler(object sender, System.EventArgs e, TuerMangagerClass.Status StatusCode);
		
		/// <summary>
		/// Backing delegate for OnStatus, handled the same way as m_OnError.
		/// </summary>
		private OnStatusEventHandler m_OnStatus;
		
		/// <summary>
		/// Event das eine Statusveränderung aufgetreten.
		/// </summary>
		public event OnStatusEventHandler OnStatus
		{
			add
			{
				lock (this)
				{
					this.m_OnStatus = (OnStatusEventHandler) System.Delegate.Combine(m_OnStatus, value);
				}
			}
			remove
			{
				lock (this)
				{
					this.m_OnStatus = (OnStatusEventHandler) System.Delegate.Remove(m_OnStatus, value);
				}
			}
		}
		
		/// <summary>
		/// Proptery für die Rückgabe der Antwort.
		/// </summary>
		public string StrAntwort
		{
			// Holds only the unfinished tail of the last read chunk, the text after its last
			// semicolon, not a whole reply.
			get { return this.m_strAntwort; }
		}

		/// <summary>
		/// Die Kommandocodes für das Schalten des Lichts.
		/// </summary>
		public string[] LichtCode
		{
			get
			{
				// Returns the stored array itself, so writing into its elements changes the codes
				// used by the next send list.
				return this.m_LichtCode;
			}
			set
			{
				// Stores the reference given; createConfigToSend reads elements 0 to 2 of it.
				this.m_LichtCode = value;
			}
		}
		
		/// <summary>
		/// Property für die Sekunden wie lange die Tür geöffnet wird.
		/// </summary>
		public byte DoorOpenTime
		{
			get
			{
				return this.m_DoorOpenTime;
			}
			set
			{
				// Only 0 and 1 pass; assigning 2 throws before the field changes.
				if (value < minDoorOpenTime || value > maxDoorOpenTime)
				{
					string message = rm.GetString("strValueException");
					// The localized message is formatted with the lower limit as the first
					// argument and the upper limit as the second.
					throw new System.Exception(String.Format(message, minDoorOpenTime.ToString(), maxDoorOpenTime.ToString()));
				}
				this.m_DoorOpenTime = value;
			}
		}

		/// <summary>
		/// Property für die Setzung der Lesezeit für ein DTMF Zeichen.
		/// </summary>
		public byte ReadingTime
		{
			get 
			{
				return this.m_ReadingTime;
			}
			set
			{
				// Accepts 0 to 4; for example, 5 throws with 0 and 4 in the message, and the
				// stored value stays unchanged.
				if (value < minReadingTime || value > maxReadingTime)
				{
					string message = rm.GetString("strValueException");
					throw new System.Exception(String.Format(message, minReadingTime.ToString(), maxReadingTime.ToString()));
				}
				this.m_ReadingTime = value;
			}
		}
		
		/// <summary>
		/// Property für die Setup der Wahlwartezeit.
		/// </summary>
		public byte WahlWaitTime
		{
			get
			{
				return this.m_WahlWaitTime;
			}
			set
			{
				// Same check as DoorOpenTime: only 0 and 1 are accepted.
				if (value < minWahlWaitTime || value > maxWahlWaitTime)
				{
					string message = rm.GetString("strValueException");
					throw new System.Exception(String.Format(message, minWahlWaitTime.ToString(), maxWahlWaitTime.ToString()));
				}
				this.m_WahlWaitTime = value;
			}
		}
		
		/// <summary>
		/// Property für die Setup welches Türsystem verwendet wird.
		/// </summary>
		public byte UseSystem
		{
			get
			{
				return this.m_UseSystem;
			}
			set
			{
				// No range check here, unlike the time properties; createConfigToSend writes the
				// value after UI with at least one digit, so 12 would be sent as UI12;.
				this.m_UseSystem = value;
			}
		}
		
		/// <summary>
		/// Property für die Setup des Türfreigabecodes.
		/// </summary>
		public string DoorCode
		{
			get
			{
				return this.m_DoorCode;
			}
			set 
			{
				// Not checked here; createConfigToSend converts it with Convert.ToInt32, so the
				// text must be a whole number, and it is sent padded to three digits.
				this.m_DoorCode = value;
			}
		}
		
		/// <summary>
		/// Propterty für den Flashkommando.
		/// </summary>
		public string FlashCode
		{
			get
			{
				return this.m_FlashCode;
			}
			set
			{
				// Written after FL into the send list by createConfigToSend; a FL reply replaces
				// it with everything after the first two characters.
				this.m_FlashCode = value;
			}
		}
		
		/// <summary>
		/// Propterty für den SpeecheQuitcode der Türmanager.
		/// </summary>
		public string SpeechQuitCode
		{
			get
			{
				return this.m_SpeechQuitCode;
			}
			set
			{
				// Must parse as a whole number when the send list is built, since it is formatted
				// there as three digits, e.g. 99 becomes SQ099;.
				this.m_SpeechQuitCode = value;
			}
		}
		
		/// <summary>
		/// Property für die RefreshSpeechTime des Türmanager.
		/// </summary>
		public string RefreshSpeechTime
		{
			get
			{
				return this.m_RefreshSpeechTime;
			}
			set
			{
				// Like SpeechQuitCode, sent as three digits after RS, e.g. 88 becomes RS088;.
				this.m_RefreshSpeechTime = value;
			}
		}
		
		/// <summary>
		/// Property für die Bellnumbers für die Klingelfunktion.
		/// </summary>
		public string[] BellNumber
		{
			get
			{
				return this.m_BellNumber;
			}
			set
			{
				// Index 0 belongs to button 1, because the send and read lists number BN commands
				// from 1 while indexing the array from 0.
				this.m_BellNumber = value;
			}
		}
		
		/// <summary>
		/// Property für die AKZ verwendung.
		/// </summary>
		public bool[] UseAKZ
		{
			get
			{
				return this.m_UseAKZ;
			}
			set
			{
				// Indexed from 0 like the number in the UA command, unlike BellNumber, whose
				// command number starts at 1.
				this.m_UseAKZ = value;
			}
		}
		
		/// <summary>
		/// Property für die AKZ Nummer
		/// </summary>
		public string AKZNumber
		{
			get
			{
				return this.m_AKZNumber;
			}
			set
			{
				// Sent after AK; an AK reply stores everything after the first two characters.
				this.m_AKZNumber = value;
			}
		}
		
		/// <summary>
		/// Propterty für den FreeSpeech
		/// </summary>
		public bool FreeSpeech
		{
			get
			{
				return this.m_FreeSpeech;
			}
			set
			{
				// Sent as 1 or 0 after FS through Convert.ToInt32; in a FS reply, a third
				// character of '1' sets it.
				this.m_FreeSpeech = value;
			}
		}
		
		/// <summary>
		/// Proptery für die Software Version des Türmanager
		/// </summary>
		public string SW_Version
		{
			get
			{
				// Stays empty until evaluate has parsed a VS reply.
				return m_swversion;
			}
		}

		/// <summary>
		/// Proptery für die Hardware Version des Türmanager
		/// </summary>
		public string HW_Version
		{
			get
			{
				// Stays empty until evaluate has parsed a VH reply.
				return this.m_hwversion;
			}
		}
		
		/// <summary>
		/// Property für die Rückgabe des Devicenames
		/// </summary>
		public string Devicekennung
		{
			get
			{
				// Set from a DE reply in evaluate, which also fills Version from the same text.
				return this.m_device;
			}
		}
		
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static TuerMangagerClass Instance
		{
			get
			{
				// The lock makes the null check and the creation one step, so two threads asking
				// at once still get one instance, and init subscribes to the read event only once.
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new TuerMangagerClass();
						// init runs before the instance is handed out, so the timer exists before
						// any send method can arm it.
						instance.init();
					}
					return instance;
				}
			}
		}
		
		/// <summary>
		/// Inits this instance.
		/// </summary>
		private void init()
		{
			try
			{
				System.Threading.TimerCallback tc = new System.Threading.TimerCallback(ConnectionControlTimerTick);
				
				// Created disabled, with -1 for both due time and period; sendKommand later arms
				// it for a single shot.
				ConnectionControlTimer = new System.Threading.Timer(tc, null, -1, -1);
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("1");
			}
			// From here on, every read chunk of the shared connection goes to OnReadEvent.
			ConnectClass.Instance.OnRead += new ConnectClass.OnReadEventHandler(this.OnReadEvent);
		}
		
		/// <summary>
		/// Verwaltet den Timertick der überwacht das dass kommando im vorgesehen zeitrahmen eintrifft.
		/// </summary>
		/// <param name="sender">Object wer dieses Event geworfen hat.</param>
		private void  ConnectionControlTimerTick(Object sender)
		{
			// Runs on a thread-pool thread two seconds after the last write unless evaluate
			// stopped the timer first, so only a reply that does not come in time gets here with
			// the flag still set.
			if (m_WaitForAnswer)
			{
				if (m_OnError != null)
				{
					System.EventArgs e = new System.EventArgs();
					
					// Handlers are called on the timer's thread, not on the form's thread, so a
					// Windows Forms handler has to marshal its calls before touching controls.
					m_OnError(this, e, TuerMangagerClass.Errors.ConnectAbort, rm.GetString("charlyClassError.ConnectAbort"));
				}
				
				// Clearing the flag makes OnReadEvent drop later chunks until the next send sets
				// it again.
				m_WaitForAnswer = false;
			}
		}
		
		/// <summary>
		/// Verwaltet das Conncetclass read event und wertet entsprechend die eingegangenen Daten aus.
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">Argumentendaten</param>
		/// <param name="dwRet">Anzahl der eingelesenen Daten</param>
		/// <param name="cBuf">Buffer mit den Daten</param>
		private void  OnReadEvent(Object sender, System.EventArgs e, uint dwRet, byte[] cBuf)
		{
			// Chunks that arrive while no reply is expected are discarded; any partial text kept
			// in m_strAntwort stays and is put in front of the next accepted chunk.
			if (!m_WaitForAnswer)
				return ;

			// Puts the unfinished tail of the previous chunk in front, so a reply split across two
			// reads is rebuilt.
			string strBuf = m_strAntwort + helperfunc.ByteArrayToString(cBuf);

			
			m_strAntwort = string.Empty;


			string[] strParts	= strBuf.Split(';');

			// Example: the chunk VS1.2;VH splits into VS1.2 and VH, and because it does not end
			// with a semicolon, VH is kept as the tail and only VS1.2 is evaluated; a next chunk
			// 3.0; then gives VH3.0; which splits into VH3.0 and an empty part that the loop
			// skips.
			if (!strBuf.EndsWith(";"))
			{
				m_strAntwort = strParts[strParts.Length - 1];
				System.Array.Clear(strParts, strParts.Length - 1, 1);
				System.Array.Resize<string>(ref strParts, strParts.Length - 1);
			}
			
			foreach (string strAntwort in strParts)
			{
				// Each complete reply is evaluated in order, and each one sends the next command,
				// so a chunk holding two replies advances the list twice.
				if (strAntwort.Trim() != string.Empty)
					evaluate(strAntwort);
			}
		}
		
		/// <summary>
		/// Wertet den gelesenen Block aus.
		/// </summary>
		/// <param name="strAntwort">Antwort von dem Türmanager.</param>
		/// <returns>1 wenn alles OK, ansonsten ein Fehler</returns>
		private int  evaluate(string strAntwort)
		{
			// Characters of the reply, used below for the single index digit that follows the
			// two-letter code.
			char[] cAntwort = strAntwort.ToCharArray();
			int    intcount	= 0;
			int    intOffset = 0;
			
			System.EventArgs e = new System.EventArgs();
			
			// Stops the timeout first, since any reply, even ERROR, counts as an answer;
			// nextConfigSend arms it again when it writes.
			ConnectionControlTimer.Change(-1, -1);
			
			//Antwort auf Falsches Kommando
			if (strAntwort.CompareTo("ERROR") == 0)
			{
				// m_sendingIndex still points at the command that was answered, so that command is
				// reported; after detectDevice the list is empty and the text is only the line
				// break.
				string strError = getLastKommando() + "\r\n";
				
				if (m_OnError != null)
				{
					m_OnError(this, e, TuerMangagerClass.Errors.BadKommand, strError);
				}
				
				// The list is not advanced, and sending stops until the caller writes again, for
				// example with currentConfigSend, which repeats the same command.
				m_WaitForAnswer = false;
				return 0;
			}
			
			if (strAntwort == "OK")
			{
				// Ein übernommener Code ist beim nächsten Senden der alte Code
				string strKommando = getLastKommando();
				if (strKommando.StartsWith(TuerMangagerClass.Kommando_DoorCode))
					m_oldDoorCode = m_DoorCode;
				if (strKommando.StartsWith(TuerMangagerClass.Kommando_LichtRelais))
					m_oldLichtCode[strKommando[2] - '0'] = m_LichtCode[strKommando[2] - '0'];
				if (m_OnStatus != null)
				{
					// OK answers a set command; the status lets the form move its progress on
					// before the next command goes out.
					m_OnStatus(this, e, TuerMangagerClass.Status.SendNextKommando);
				}
				
				// Writes the next command and re-arms the timer, or returns -1 when the list is
				// done.
				intcount = nextConfigSend();
				
				if (intcount == -1)
				{
					m_WaitForAnswer = false;
					if (m_OnStatus != null)
					{
						m_OnStatus(this, e, TuerMangagerClass.Status.AllSend);
					}
				}
				return 1;
			}
			
			// The first two characters pick the field, and a reply shorter than two characters
			// throws here; a reply with an unknown code stores nothing but still advances the list
			// below.
			string strCommand = strAntwort.Substring(0, 2);
			switch (strCommand)
			{
				case TuerMangagerClass.Kommando_Device: 
					m_device = strAntwort.Substring(2);
					// m_device is the text after DE, and its characters 4-5, 6-7 and 8-9 become
					// the three version numbers, e.g. device text ABCD010108 gives 1, 1 and 8; the
					// text needs at least ten characters with digits there, or Convert throws.
					this.m_Version.first = System.Convert.ToInt16(this.m_device.Substring(4, 2));
					this.m_Version.second = System.Convert.ToInt16(this.m_device.Substring(6, 2));
					this.m_Version.three = System.Convert.ToInt16(this.m_device.Substring(8, 2));
					
					if (m_OnStatus != null)
					{
						m_OnStatus(this, e, TuerMangagerClass.Status.DeviceIsDetected);
					}
					
					// Hat der Empfänger eine neue Liste begonnen, ist ihr erstes Kommando schon
					// gesendet; ohne Liste endet die Erkennung mit AllSend.
					if (m_strSetKommando.Count > 0)
						return 1;
					break;
				
				case TuerMangagerClass.Kommando_SWVersion: 
					m_swversion = strAntwort.Substring(2);
					break;
				
				case TuerMangagerClass.Kommando_HWVersion: 
					m_hwversion = strAntwort.Substring(2);
					break;
				
				case TuerMangagerClass.Kommando_ReadingtTime: 
					// Stored directly, without the range check that the ReadingTime property
					// applies.
					m_ReadingTime = System.Convert.ToByte(strAntwort.Substring(2), 10);
					break;
				
				case TuerMangagerClass.Kommando_DoorOpenTime: 
					m_DoorOpenTime = System.Convert.ToByte(strAntwort.Substring(2), 10);
					break;
				
				case TuerMangagerClass.Kommando_DoorCode: 
					// The round trip through Int16 drops leading zeros, e.g. DC029 stores 29; the
					// same value becomes the old code that createConfigToSend sends first.
					m_DoorCode = System.Convert.ToInt16(strAntwort.Substring(2)).ToString();
					m_oldDoorCode = m_DoorCode;
					break;
				
				case TuerMangagerClass.Kommando_BellNumber: 
					// The third character is the 1-based button number and the phone number starts
					// at the fourth, e.g. BN2123 stores 123 at index 1.
					intOffset = int.Parse(cAntwort[2].ToString()) - 1;
					m_BellNumber[intOffset] = strAntwort.Substring(3);
					break;
				
				case TuerMangagerClass.Kommando_UseAKZ: 
					// Here the digit is 0-based, e.g. UA01 sets m_UseAKZ[0] to true; any fourth
					// character other than 1 gives false.
					intOffset = int.Parse(cAntwort[2].ToString());
					m_UseAKZ[intOffset] = cAntwort[3].Equals('1');
					break;
				
				case TuerMangagerClass.Kommando_WahlWaitTime: 
					m_WahlWaitTime = System.Convert.ToByte(strAntwort.Substring(2), 10);
					break;
				
				case TuerMangagerClass.Kommando_AKZNumber: 
					m_AKZNumber = strAntwort.Substring(2);
					break;

				case TuerMangagerClass.Kommando_UseSystem: 
					m_UseSystem = System.Convert.ToByte(strAntwort.Substring(2), 10);
					break;
				
				case TuerMangagerClass.Kommando_FreeSpeech: 
					// The third character decides, e.g. FS1 gives true and FS0 gives false.
					m_FreeSpeech = cAntwort[2].Equals('1');
					break;
				
				case TuerMangagerClass.Kommando_SpeechQuit: 
					// Leading zeros are dropped as with the door code, e.g. SQ099 stores 99.
					m_SpeechQuitCode = System.Convert.ToInt16(strAntwort.Substring(2)).ToString();
					break;
				
				case TuerMangagerClass.Kommando_RefreshSpeechTime: 
					m_RefreshSpeechTime = System.Convert.ToInt16(strAntwort.Substring(2)).ToString();
					break;
				
				case TuerMangagerClass.Kommando_FlashSign: 
					m_FlashCode = strAntwort.Substring(2);
					break;
				
				case TuerMangagerClass.Kommando_LichtRelais: 
					intOffset = int.Parse(cAntwort[2].ToString());
					// The digit after LN is 0-based and the code follows it, e.g. LN1040 stores 40
					// at index 1 and copies it to the old code for index 1.
					m_LichtCode[intOffset] = System.Convert.ToInt16(strAntwort.Substring(3)).ToString();
					m_oldLichtCode[intOffset] = m_LichtCode[intOffset];
					break;
				}
				
			
			// Every parsed reply (but a DE reply that began a new list) moves on to the next
			// command, whether it set a field or not, so reading a list walks itself one reply at a time.
			if (m_OnStatus != null)
			{
				m_OnStatus(this, e, TuerMangagerClass.Status.SendNextKommando);
			}
			
			intcount = nextConfigSend();
			
			if (intcount == -1)
			{
				// At the end the flag is cleared, so the timer and later chunks no longer count as
				// a pending answer.
				m_WaitForAnswer = false;
				if (m_OnStatus != null)
				{
					m_OnStatus(this, e, TuerMangagerClass.Status.AllSend);
				}
			}
			return 1;
		}
		
		/// <summary>
		/// Setzt die Default Werte in Türmanager.
		/// </summary>
		public void  setDefault()
		{
			// Puts the in-memory values back to the start values of the field initializers, and
			// nothing reaches the unit until a send list is built and sent; the old door and light
			// codes, FreeSpeech and Version keep their values.
			m_ReadingTime		= 2;
			m_DoorOpenTime		= 0;
			m_WahlWaitTime		= 0;
			m_UseSystem			= 0;
			m_DoorCode			= "29";
			// New arrays are created, so arrays obtained earlier from BellNumber or LichtCode keep
			// their old values.
			m_BellNumber		= new [] {"21", "22", "23" };
            m_LichtCode			= new [] {"41", "40", "42" };
			m_AKZNumber			= string.Empty;
			m_FlashCode			= "**";
			m_SpeechQuitCode	= "99";
			m_RefreshSpeechTime	= "88";
			m_UseAKZ			= new bool[3];
		}
		
		/// <summary>
		/// Liest die XML Datei mit der Konfiguration des Türmanagers ein.
		/// </summary>
		/// <param name="strFilename">Dateinamen des Dokumentes.</param>
		/// <returns>1 wenn alles OK, sonst ein Fehler</returns>
		public int loadConfig(string strFilename)
		{
			int _result = 1;
			
			XmlSerializer xsEncode = new XmlSerializer(typeof(TuerMangagerClass));
			
			// FileMode.Open needs an existing file, otherwise a FileNotFoundException is thrown.
			FileStream file = new FileStream(strFilename, FileMode.Open);
			XmlReaderSettings settings = new XmlReaderSettings();
			// A DTD in the file is rejected, and with no resolver no outside resource is loaded
			// while reading.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			XmlReader reader = XmlReader.Create(file, settings);
			TuerMangagerClass tempTm = null;
			try
			{
				tempTm = (TuerMangagerClass) xsEncode.Deserialize(reader);
			}
			catch (InvalidOperationException)
			{
				// Keine Konfiguration oder ein ungültiger Wert darin
				_result = 0;
			}
			file.Close();

			// Die gelesenen Einstellungen in die gemeinsame Instanz übernehmen
			if (tempTm != null)
			{
				foreach (System.Reflection.PropertyInfo property in typeof(TuerMangagerClass).GetProperties())
				{
					if (property.CanWrite)
						property.SetValue(this, property.GetValue(tempTm, null), null);
				}
			}
			return _result;
		}
		
		/// <summary>
		/// Speichert die Konfiguration vom Türmanager in dem XML File.
		/// </summary>
		/// <param name="strFilename">Dateinamen des Dokumentes.</param>
		public void  saveConfig(string strFilename)
		{
			XmlSerializer xsEncode = new XmlSerializer(typeof(TuerMangagerClass));
			
			// FileMode.Create makes a new file or truncates an existing one.
			FileStream file = new FileStream(strFilename, FileMode.Create);
			
			// Serializes the shared instance, which is this object whenever it was obtained
			// through Instance.
			try
			{
				xsEncode.Serialize(file, TuerMangagerClass.instance);
			}
			finally
			{
				file.Close();
			}
		}
		
		/// <summary>
		/// Prüft, ob sich die Codes, die createConfigToSend als Zahlen sendet, als ganze Zahlen lesen lassen.
		/// </summary>
		/// <param name="strErrors">Gibt an welche Fehler aufgetreten sind.</param>
		/// <returns>true wenn Daten alle in Ordnung sind, sonst false</returns>
		public bool checkCorrect(ref System.Collections.Generic.List<string> strErrors)
		{
			bool result = true;

            strErrors = new System.Collections.Generic.List<string>();

			// Ein Feld ohne ganze Zahl (etwa ein leeres) ließe Convert.ToInt32 in createConfigToSend scheitern
			string[] strKommandos = new string[] { Kommando_DoorCode, Kommando_SpeechQuit, Kommando_RefreshSpeechTime, Kommando_LichtRelais + "0", Kommando_LichtRelais + "1", Kommando_LichtRelais + "2" };
			string[] strWerte = new string[] { m_DoorCode, m_SpeechQuitCode, m_RefreshSpeechTime, m_LichtCode[0], m_LichtCode[1], m_LichtCode[2] };
			int nWert;
			for (int i = 0; i < strWerte.Length; i++)
			{
				if (!int.TryParse(strWerte[i], out nWert))
				{
					strErrors.Add(strKommandos[i] + ": " + String.Format(rm.GetString("strValueException"), 0, 999));
					result = false;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Fragt die Gerätekennung ab.
		/// </summary>
		/// <returns></returns>
		public int detectDevice()
		{
			// Clears the list so the DE reply ends the exchange: nextConfigSend finds the index
			// past the empty list and returns -1, which leads to AllSend after DeviceIsDetected.
			m_strSetKommando.Clear();
			return sendKommand(String.Format("{0:s};", TuerMangagerClass.Kommando_Device));
		}
		
		/// <summary>
		/// Erzeugt die Kommando string um die gesamte Konfiguration einzulesen.
		/// </summary>
		/// <returns>Anzahl der Kommandos in der Konfiguration.</returns>
		public int createConfigToRead()
		{
			m_strSetKommando.Clear();
			// Every entry is a query, and the unit is asked in this order, each reply triggering
			// the next; the list starts VS;, VH;, RT?;, OT?;, DC?;.
			m_strSetKommando.Add(String.Format("{0:s};", TuerMangagerClass.Kommando_SWVersion));
			m_strSetKommando.Add(String.Format("{0:s};", TuerMangagerClass.Kommando_HWVersion));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_ReadingtTime));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_DoorOpenTime));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_DoorCode));
			
			for (int intcount = 0; intcount < TuerMangagerClass.MAX_KLINGELTASTER; intcount++)
			{
				// Each button gets BN with a 1-based number and UA with a 0-based number, e.g.
				// BN1?; and UA0?; for the first button.
				m_strSetKommando.Add(String.Format("{0:s}{1:0}?;", TuerMangagerClass.Kommando_BellNumber, intcount + 1));
				m_strSetKommando.Add(String.Format("{0:s}{1:0}?;", TuerMangagerClass.Kommando_UseAKZ, intcount));
			}
			
			
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_WahlWaitTime));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_AKZNumber));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_SpeechQuit));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_RefreshSpeechTime));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_FlashSign));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_UseSystem));
			m_strSetKommando.Add(String.Format("{0:s}?;", TuerMangagerClass.Kommando_FreeSpeech));
			// Uses the version from the last DE reply: 1.1 or higher, or a third number above 7,
			// adds the three light queries, giving 21 entries instead of 18; before any DE reply
			// the version fields are 0, so the light queries are left out.
			if (this.m_Version.first > 1 || (this.m_Version.first == 1 && this.m_Version.second >= 1) || this.m_Version.three > 7)
			{
				m_strSetKommando.Add(String.Format("{0:s}0?;", TuerMangagerClass.Kommando_LichtRelais));
				m_strSetKommando.Add(String.Format("{0:s}1?;", TuerMangagerClass.Kommando_LichtRelais));
				m_strSetKommando.Add(String.Format("{0:s}2?;", TuerMangagerClass.Kommando_LichtRelais));
			}
			// The count lets the caller size a progress display; beginConfigSend must follow to
			// start sending.
			return m_strSetKommando.Count;
		}
		
		/// <summary>
		/// Erzeugt die Kommando string um die gesamte Konfiguration an den Türmanager zu senden.
		/// </summary>
		/// <returns>Anzahl der Kommandos in der Konfiguration.</returns>
		public int createConfigToSend()
		{
			this.m_strSetKommando.Clear();
			
			// d1 writes at least one digit, e.g. ReadingTime 2 gives RT2;.
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d1};", TuerMangagerClass.Kommando_ReadingtTime, this.m_ReadingTime));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d1};", TuerMangagerClass.Kommando_DoorOpenTime, this.m_DoorOpenTime));
			// Sends the old and the new code as two three-digit numbers, e.g. old 29 and new 123
			// give DC029123;, so both strings must parse as whole numbers.
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d03}{2:d03};", TuerMangagerClass.Kommando_DoorCode, System.Convert.ToInt32(this.m_oldDoorCode), System.Convert.ToInt32(this.m_DoorCode)));
			
			
			for (int intcount = 0; intcount < TuerMangagerClass.MAX_KLINGELTASTER; intcount++)
			{
				// Button numbers start at 1, so the first entry is BN1 followed by the first phone
				// number and a semicolon.
				this.m_strSetKommando.Add(String.Format("{0:s}{1:0}{2:s20};", TuerMangagerClass.Kommando_BellNumber, intcount + 1, this.m_BellNumber[intcount]));
				// Convert.ToInt32 turns the flag into 1 or 0, e.g. UA01; when the first button
				// uses the AKZ.
				this.m_strSetKommando.Add(String.Format("{0:s}{1:0}{2:d};", TuerMangagerClass.Kommando_UseAKZ, intcount, System.Convert.ToInt32(this.m_UseAKZ[intcount])));
			}
			
			
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d1};", TuerMangagerClass.Kommando_WahlWaitTime, this.m_WahlWaitTime));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:s4};", TuerMangagerClass.Kommando_AKZNumber, this.m_AKZNumber));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d1};", TuerMangagerClass.Kommando_UseSystem, System.Convert.ToInt32(this.m_UseSystem)));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d03};", TuerMangagerClass.Kommando_SpeechQuit, System.Convert.ToInt32(this.m_SpeechQuitCode)));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d03};", TuerMangagerClass.Kommando_RefreshSpeechTime, System.Convert.ToInt32(this.m_RefreshSpeechTime)));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:s3};", TuerMangagerClass.Kommando_FlashSign, this.m_FlashCode));
			this.m_strSetKommando.Add(String.Format("{0:s}{1:d};", TuerMangagerClass.Kommando_FreeSpeech, System.Convert.ToInt32(this.m_FreeSpeech)));

			if (this.m_Version.first > 1 || (this.m_Version.first == 1 && this.m_Version.second >= 1) || this.m_Version.three > 7)
			{
				this.m_strSetKommando.Add(String.Format("{0:s}0{1:d03}{2:d03};", TuerMangagerClass.Kommando_LichtRelais,
				              System.Convert.ToInt32(this.m_oldLichtCode[0]),
				              System.Convert.ToInt32(this.m_LichtCode[0])));
				this.m_strSetKommando.Add(String.Format("{0:s}1{1:d03}{2:d03};", TuerMangagerClass.Kommando_LichtRelais,
				              System.Convert.ToInt32(this.m_oldLichtCode[1]),
				              System.Convert.ToInt32(this.m_LichtCode[1])));
				this.m_strSetKommando.Add(String.Format("{0:s}2{1:d03}{2:d03};", TuerMangagerClass.Kommando_LichtRelais,
				              System.Convert.ToInt32(this.m_oldLichtCode[2]),
				              System.Convert.ToInt32(this.m_LichtCode[2])));
			}
			// SV is the last entry, so the unit is told to store the values only after every
			// earlier command has been answered with OK.
			this.m_strSetKommando.Add(String.Format("{0:s};", TuerMangagerClass.Kommando_SAVE));
			return this.m_strSetKommando.Count;
		}
		
		/// <summary>
		/// Sendet das von aussen gesetzte Kommando an den Türmangager..
		/// </summary>
		/// <param name="strKommand">Kommandocode der gesendet wird.</param>
		/// <returns>1 wenn alles OK, sonst ein Fehler</returns>
		private int sendKommand(string strKommand)
		{
			
			//Warten auf das nächste Kommando
			this.m_WaitForAnswer = true;
			
			// The flag is set before the write, so a reply that comes back at once is not dropped
			// by OnReadEvent; the timer fires once after two seconds with no repeat, unless
			// evaluate stops it.
			ConnectionControlTimer.Change(2000, -1);
			
			// The result of Write is handed back unchanged to every send method.
			return ConnectClass.Instance.Write(strKommand);
		}
		
		/// <summary>
		/// Beginnt die Kommandocode an den Türmanager zu senden.
		/// </summary>
		/// <returns>1 wenn alles OK, sonst ein Fehler</returns>
		public int beginConfigSend()
		{
			// Restarts from the first entry; the list must not be empty, so a create method has to
			// run first, and detectDevice leaves the list empty.
			this.m_sendingIndex = 0;
			return sendKommand(this.m_strSetKommando[this.m_sendingIndex]);
		}
		
		/// <summary>
		/// Gibt das letzte Kommando zurück.
		/// </summary>
		/// <returns>Letztes Kommando.</returns>
		public string getLastKommando()
		{
			// Once the last entry has been answered, the index equals the count, and an empty
			// string is returned.
			if (m_sendingIndex < this.m_strSetKommando.Count)
				return this.m_strSetKommando[this.m_sendingIndex];
			return string.Empty;
		}
		
		/// <summary>
		/// Sendet den nächsten Kommando an die Türmanager
		/// </summary>
		/// <returns>-1 wenn das Ende erreicht wurde, 1 wenn alles ok, sonst ein fehler</returns>
		public int nextConfigSend()
		{
			// The index moves before the check, so after the last entry it ends equal to Count,
			// which getLastKommando and currentConfigSend rely on.
			this.m_sendingIndex++;
			if (this.m_sendingIndex >= this.m_strSetKommando.Count)
			{
				return -1;
			}
			else
			{
				return sendKommand(this.m_strSetKommando[this.m_sendingIndex]);
			}
		}
		
		/// <summary>
		/// sendet den aktullen Kommando an die Türmanager.
		/// </summary>
		/// <returns>-1 wenn das Ende erreicht wurde, 1 wenn alles ok, sonst ein fehler</returns>
		public int currentConfigSend()
		{
			// Writes the entry at the current index again, e.g. after ERROR or a timeout, and
			// returns -1 once the list has been finished.
			if (this.m_sendingIndex == this.m_strSetKommando.Count)
				return -1;
			return sendKommand(this.m_strSetKommando[this.m_sendingIndex]);
		}
		
		/// <summary>
		/// Gibt immer 1 zurück.
		/// </summary>
		/// <returns>1 wenn alles OK, sonst ein Fehler</returns>
		public int readAll()
		{
			return 1;
		}
		
	}
}
