/*
 * Gives static access to localized strings through a lazily created singleton that holds a
 * DemoUI.Language manager. The text properties look up keys in the loaded string table.
 * InitializeApplication reads the assembly title and product once and records the application
 * type. That type picks the string-table handle, the help file and the notification title. Callers
 * must run InitializeApplication, then initLanguageHandle, then setLanguage, before reading texts.
 */
using System;
using System.IO;
using System.Windows.Forms;

using DemoUI;

namespace ExpressNotify
{
	public class Messages
	{
        /// <summary>
        /// Returns the AssemblyTitle value. It stays empty until InitializeApplication has run.
        /// </summary>
        public static string APPLICATION_NAME
        {
            get { return applicationTitle; }
        }
        public static string EVENT_INFORMATION
        {
            get { return getLocalString(STRING_TABLE_INFORMATION_TEXT); }
        }
        public static string EVENT_WARNING
        {
            get { return getLocalString(STRING_TABLE_WARNING_TEXT); }
        }
        public static string EVENT_ERROR
        {
            get { return getLocalString(STRING_TABLE_ERROR_TEXT); }
        }

		/// <summary>
		/// Called both from Main and from the listening thread. The getInstance lock guards only
		/// the creation of the instance, not this call.
		/// </summary>
		public static void setLanguage ( string name )
		{
			getInstance().languageManager.setLanguage( name );
		}

		public static void initLanguageHandle()
		{
			string		sHandleID = null;

			// The string table handle name depends on the product, so IsWELROREL only gives the right
			// answer after InitializeApplication has run.
			if ( true == IsWELROREL() )
			{
				sHandleID = STRING_TABLE_TITLE_WELROREL;
			}
			else
			{
				sHandleID = STRING_TABLE_TITLE_DSR;
			}
			// String tables are read from a Languages folder beside the executable, with the txt
			// extension.
			getInstance().languageManager.initSTHandle ( Path.Combine( Application.StartupPath, "Languages" ), sHandleID, "txt" );
		}

        public static string EVENT_COLUMN_TYPE
        {
            get { return getLocalString(STRING_TABLE_TYPE_TEXT); }
        }
        public static string EVENT_COLUMN_DATE
        {
            get { return getLocalString(STRING_TABLE_DATE_TEXT); }
        }
        public static string EVENT_COLUMN_TIME
        {
            get { return getLocalString(STRING_TABLE_TIME_TEXT); }
        }
        public static string EVENT_COLUMN_DESCRIPTION
        {
            get { return getLocalString(STRING_TABLE_DESCRIPTION_TEXT); }
        }

        public static string LINK_DETAILS
        {
			get { return getLocalString(STRING_TABLE_DETAILS_TEXT); }
        }

		public static string MAIN_WINDOW_EXIT_MESSAGE
		{
			get	{ return getLocalString(STRING_TABLE_EXIT_MSG); }
		}

        public static string EXTRACT_EVENT_LIST_ERROR
        {
			get	{ return getLocalString(STRING_TABLE_EXTRACT_ERROR); }
        }

        public static string INSTANCE_ALREADY_EXISTED
        {
			get
			{
				// The localized text is a format string that receives the application title.
				string msg = getLocalString(STRING_TABLE_INSTANCE_RUN_MSG);
				return string.Format ( msg, applicationTitle );
			}
        }

		public static string HELP_FILE_NAME
		{
			get
			{
				if ( IsWELROREL () )
				{
					return HELP_FILE_NAME_WELROREL;
				}
                return HELP_FILE_NAME_DSREXPRESS;
			}
		}

		/// <summary>
		/// Returns a fixed title chosen by product type, not a looked-up string.
		/// </summary>
		public static string NotificationTitle
		{
			get
			{
				if ( IsWELROREL() )
				{
					return Messages.STRING_TABLE_TITLE_WELROREL;
				}
				else
				{
					return Messages.STRING_TABLE_TITLE_DSR;
				}
			}
		}

		public static string MESSAGE_TITLE
		{
			get { return applicationTitle; }
		}

		public static void InitializeApplication()
		{
			System.Reflection.Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();
			object[] objArrayAttributes = executing.GetCustomAttributes(true);
			foreach (Attribute attr in objArrayAttributes)
			{
				// When an attribute appears, its value overwrites the field. A missing attribute
				// leaves the empty default.
				if (attr is System.Reflection.AssemblyTitleAttribute)
				{
					// Get the application title
					applicationTitle = ((System.Reflection.AssemblyTitleAttribute)attr).Title;
				}
				else if (attr is System.Reflection.AssemblyProductAttribute)
				{
					// Get the application product which has been set in assemble info
                    applicationProduct = ((System.Reflection.AssemblyProductAttribute)attr).Product;
				}
			}
			// Any product string other than the exact WELROREL name is treated as DiskSafe Express.
			if (applicationProduct == PRODUCT_WELROREL_STRING)
			{
				applicationType = TYPE_WELROREL;
			}
            else
			{
				applicationType = TYPE_DSR_EXPRESS;
			}
		}

        /// <summary>
        /// Both this and IsDSRExpress are false while applicationType is still 0, that is, before
        /// InitializeApplication.
        /// </summary>
        public static bool IsWELROREL()
		{
			return ( applicationType == TYPE_WELROREL );
		}

        public static bool IsDSRExpress()
		{
			return ( applicationType == TYPE_DSR_EXPRESS );
		}

		// implement singleton
		private static Messages getInstance()
		{
			// The lock keeps two threads from each creating an instance on first use.
			lock ( typeof(Messages) )
			{
				if ( inst == null )
				{
					inst = new Messages();
				}
				return inst;
			}
		}

		public string transferLocalString ( string strID )
		{
			string	szResult = null;
			try
			{
				// Any exception here is swallowed and leaves szResult null. That includes a null
				// languageManager after a failed constructor, so the lookup then returns null.
				szResult	= languageManager.getValue ( strID );
			}
			catch (System.Exception /* exception */)
			{
			}
			return szResult;
		}
		public static string getLocalString ( string strID )
		{
			return getInstance().transferLocalString ( strID );
		}

		public static string getCurrentLanguage ()
		{
			return getInstance().languageManager.CurrentLanguage;
		}

		private DemoUI.Language languageManager = null;

		// variables of transferring returned string by service to local language
		private const string STRING_TABLE_INFORMATION_TEXT	= "InformationText";
		private const string STRING_TABLE_WARNING_TEXT		= "WarningText";
		private const string STRING_TABLE_ERROR_TEXT		= "ErrorText";
		private const string STRING_TABLE_TYPE_TEXT			= "TypeText";
		private const string STRING_TABLE_DATE_TEXT			= "DateText";
		private const string STRING_TABLE_TIME_TEXT			= "TimeText";
		private const string STRING_TABLE_DESCRIPTION_TEXT	= "DescriptionText";
		private const string STRING_TABLE_DETAILS_TEXT		= "DetailsText";

		private const string STRING_TABLE_EXIT_MSG			= "ExitMessage";
		private const string STRING_TABLE_EXTRACT_ERROR		= "ExtractError";
		private const string STRING_TABLE_INSTANCE_RUN_MSG	= "InstanceRunMessage";

		private const string STRING_TABLE_TITLE_WELROREL			= "WELROREL Notification";
		private const string STRING_TABLE_TITLE_DSR			= "DSE Notification";

		private const string HELP_FILE_NAME_WELROREL = "WELROREL.chm";
		private const string HELP_FILE_NAME_DSREXPRESS = "DiskSafeExpress.chm";
		/// <summary>
		/// Compared for exact, case-sensitive equality with the AssemblyProduct value.
		/// </summary>
		private const string PRODUCT_WELROREL_STRING = "Client Backup and Recovery";
        private const string PRODUCT_DSR_EXPRESS_STRING = "DiskSafe Express";

		// private ctor for singleton
		private Messages()
		{
			try
			{
				// create language handle
				languageManager = new DemoUI.Language();
			}
			catch (System.Exception /* exception */)
			{
			}
		}

		private static Messages inst		= null;
		/// <summary>
		/// 0 matches neither type constant, so code that runs before InitializeApplication sees
		/// neither product.
		/// </summary>
		private static int applicationType	= 0;
		private static string applicationTitle = "";
        private static string applicationProduct = "";

		// Mutually exclusive types for Application.
		private static int TYPE_DSR_EXPRESS = 1;
        private static int TYPE_WELROREL = 2;
	}
}
