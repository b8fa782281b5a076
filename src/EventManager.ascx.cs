/*
 * Holds part of an admin control in a DotNetNuke module and the spreadsheet export writer nested
 * inside it. The constructor fills a currency dictionary and a set of display strings from
 * StringResources.StringLookup, and field initializers set up empty data sets and lists. Two
 * static helpers test a string's ending and a reflected method's name. The nested ExcelWriter
 * emits an indented XML workbook through one XmlWriter and needs a fixed call order: construct
 * with a file name, WriteStartDocument, then for each sheet WriteStartWorksheet, any column
 * definitions and WriteEndWorksheet, then WriteEndDocument and Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvriRen.Modules.LanraVexnews.Library;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Installer.Blocker;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using System.Reflection;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.JavaScriptLibraries;
using System.Web.Script.Serialization;
using EvriRen.Modules.LanraVexNews.MessageCenter;
using EvriRen.Modules.LanraVexNews.MessageCenter.Entities;
using DotNetNuke.Application;
using EvriRen.Modules.LanraVexNews.CustomFields;
using System.Web.UI.WebControls.Expressions;
using System;
using System.Collections.Generic;
using DotNetNuke;
using System.Data.Common;
using DotNetNuke.Framework.Providers;
using System.Data.SqlClient;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Portals.Internal;
using DotNetNuke.Entities.Controllers;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using DotNetNuke.Services.FileSystem;
using System.IO;
using DotNetNuke.Security;                  
using DotNetNuke.Services.Search; 
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Registration;
using System.Net.Mail;
using EvriRen.Modules.LanraVexNews.CustomFields;
using System;
using System.Data;
using System.Security.Policy;
using System.Web;
using System.Net.Sockets;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Analytics.Config;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Mobile;
using DotNetNuke.Services.FileSystem;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.VLibrary;
using EvriRen;

namespace EvriRen.Modules.LanraVexNews
{
	#region "Class"
	public partial class EventManager : AdminModuleBase
	{
		#region "Constructors"

		/// <summary>
		/// Field initializers such as the export file names and profileAddressFields run before
		/// this body, so by the time the lookups below execute those fields already hold their
		/// values.
		/// </summary>
		public EventManager()
		{
			// Twenty-five key/value pairs, each key and value taken from the string lookup. A
			// collection initializer calls Add for every pair, so if two lookups returned the same
			// key the constructor would throw ArgumentException and the control could not be
			// created.
			currencies = new System.Collections.Generic.Dictionary<string, string>()
			{
				{ StringResources.StringLookup.GetString(34156), StringResources.StringLookup.GetString(34166) },
				{ StringResources.StringLookup.GetString(34204), StringResources.StringLookup.GetString(34214) },
				{ StringResources.StringLookup.GetString(34246), StringResources.StringLookup.GetString(34256) },
				{ StringResources.StringLookup.GetString(34290), StringResources.StringLookup.GetString(34300) },
				{ StringResources.StringLookup.GetString(34328), StringResources.StringLookup.GetString(34338) },
				{ StringResources.StringLookup.GetString(34366), StringResources.StringLookup.GetString(34376) },
				{ StringResources.StringLookup.GetString(34388), StringResources.StringLookup.GetString(34398) },
				{ StringResources.StringLookup.GetString(34434), StringResources.StringLookup.GetString(34444) },
				{ StringResources.StringLookup.GetString(34480), StringResources.StringLookup.GetString(34490) },
				{ StringResources.StringLookup.GetString(34530), StringResources.StringLookup.GetString(34540) },
				{ StringResources.StringLookup.GetString(34568), StringResources.StringLookup.GetString(34578) },
				{ StringResources.StringLookup.GetString(34616), StringResources.StringLookup.GetString(34626) },
				{ StringResources.StringLookup.GetString(34654), StringResources.StringLookup.GetString(34664) },
				{ StringResources.StringLookup.GetString(34698), StringResources.StringLookup.GetString(34708) },
				{ StringResources.StringLookup.GetString(34748), StringResources.StringLookup.GetString(34758) },
				{ StringResources.StringLookup.GetString(34792), StringResources.StringLookup.GetString(34802) },
				{ StringResources.StringLookup.GetString(34830), StringResources.StringLookup.GetString(34840) },
				{ StringResources.StringLookup.GetString(34872), StringResources.StringLookup.GetString(34882) },
				{ StringResources.StringLookup.GetString(34912), StringResources.StringLookup.GetString(34922) },
				{ StringResources.StringLookup.GetString(34958), StringResources.StringLookup.GetString(34968) },
				{ StringResources.StringLookup.GetString(34998), StringResources.StringLookup.GetString(35008) },
				{ StringResources.StringLookup.GetString(35034), StringResources.StringLookup.GetString(35044) },
				{ StringResources.StringLookup.GetString(35082), StringResources.StringLookup.GetString(35092) },
				{ StringResources.StringLookup.GetString(35114), StringResources.StringLookup.GetString(35124) },
				{ StringResources.StringLookup.GetString(35152), StringResources.StringLookup.GetString(35162) }
			};
			// Each label below is looked up once per control instance and kept in its own field,
			// so later code reads the field instead of calling the lookup again.
			topControlTitle = StringResources.StringLookup.GetString(35188);
			filterBy = StringResources.StringLookup.GetString(35244);
			confirmation = StringResources.StringLookup.GetString(35268);
			selectAction = StringResources.StringLookup.GetString(35368);
			reserved = StringResources.StringLookup.GetString(35412);
			totalSeats = StringResources.StringLookup.GetString(35434);
			remaining = StringResources.StringLookup.GetString(35462);
			unlimited = StringResources.StringLookup.GetString(35484);
			recurring = StringResources.StringLookup.GetString(35506);
			yes = StringResources.StringLookup.GetString(35528);
			no = StringResources.StringLookup.GetString(35538);
			owner = StringResources.StringLookup.GetString(35546);
			waitingForApproval = StringResources.StringLookup.GetString(35560);
			fee = StringResources.StringLookup.GetString(35604);
			free = StringResources.StringLookup.GetString(35614);
			moderated = StringResources.StringLookup.GetString(35626);
			activeReg = StringResources.StringLookup.GetString(35648);
			registrationDate = StringResources.StringLookup.GetString(35670);
			cancellationDate = StringResources.StringLookup.GetString(35708);
			notVerified = StringResources.StringLookup.GetString(35746);
			verified = StringResources.StringLookup.GetString(35774);
			alreadyRejected = StringResources.StringLookup.GetString(35794);
			eventRegistrationUserdata = StringResources.StringLookup.GetString(35830);
			createEmailTemplate = StringResources.StringLookup.GetString(35892);
			fileName = StringResources.StringLookup.GetString(35938);
			days = StringResources.StringLookup.GetString(35962);
			hours = StringResources.StringLookup.GetString(35976);
			minutes = StringResources.StringLookup.GetString(35992);
			instant = StringResources.StringLookup.GetString(36012);
			before = StringResources.StringLookup.GetString(36030);
			noStatus = StringResources.StringLookup.GetString(36048);
			sent = StringResources.StringLookup.GetString(36070);
			pending = StringResources.StringLookup.GetString(36082);
			openIn = StringResources.StringLookup.GetString(36100);
			registrationID = StringResources.StringLookup.GetString(36118);
			locUserStatusYes = StringResources.StringLookup.GetString(36150);
			locUserStatusNo = StringResources.StringLookup.GetString(36182);
			locUserStatusMaybe = StringResources.StringLookup.GetString(36212);
			locStrID = StringResources.StringLookup.GetString(36248);
			emailEventLinks = StringResources.StringLookup.GetString(36256);
			emailNotificationTemplates = StringResources.StringLookup.GetString(36294);
			emailSettings = StringResources.StringLookup.GetString(36354);
			emailLog = StringResources.StringLookup.GetString(36386);
			approvalNeeded = StringResources.StringLookup.GetString(36396);
			newEventRegistration = StringResources.StringLookup.GetString(36430);
			verifyingRegistrationForUnregisteredUsers = StringResources.StringLookup.GetString(36478);
			awaitingRegistrationApproval = StringResources.StringLookup.GetString(36572);
			rejectRegistration = StringResources.StringLookup.GetString(36636);
			confirmRegistration = StringResources.StringLookup.GetString(36682);
            paymentRequest = StringResources.StringLookup.GetString(36730);
			// Unlike its neighbours this field is set to an empty string here rather than from the
			// lookup; it is protected, so markup or derived code can read it.
			TotalCountListOfAttendess = "";
			unregisterNotification = StringResources.StringLookup.GetString(36764);
			dateFormat = "";

            // Starts the sort selection at a looked-up default; code elsewhere may overwrite it.
            selectedSortField = StringResources.StringLookup.GetString(36814);

        }

		#endregion

		#region "Fields"

        /// <summary>
        /// Filled in the constructor; any lookup that can fail must not return a duplicate key, as
        /// noted there.
        /// </summary>
        Dictionary<string, string> currencies;
		string selectedSortField;
		/// <summary>
		/// Null until something assigns it, so readers must handle the no-override case explicitly.
		/// </summary>
		int? timeZoneOverride = null;
		String ArticleFilter = String.Empty;
		/// <summary>
		/// Null means no start-date filter has been set.
		/// </summary>
		DateTime? filterStartDate = null;
        /// <summary>
        /// Starts true, so access is granted until code elsewhere clears it.
        /// </summary>
        private bool CanAccess = true;

		/// <summary>
		/// One controller per control instance, created with the field initializers.
		/// </summary>
		PermissionsController permissionsController = new PermissionsController();


		string ItemKey = string.Empty;
		protected string TotalCountListOfAttendess;
		/// <summary>
		/// Created empty; it is not filled in the code shown here.
		/// </summary>
		DataSet CategoryData = new DataSet();

        /// <summary>
        /// Defaults to true, so listings include everything unless the flag is cleared.
        /// </summary>
        private bool ShowAllItems = true;

		/// <summary>
		/// Non-generic list, so items come back as object and need a cast when read.
		/// </summary>
		System.Collections.ArrayList SelectedIds = new System.Collections.ArrayList();

		System.Collections.Generic.List<System.Web.UI.WebControls.ListItem> CategoryItems = new System.Collections.Generic.List<System.Web.UI.WebControls.ListItem>();

		string selectedLang = string.Empty;
		/// <summary>
		/// Six profile field names, each resolved from the lookup when the field initializers run.
		/// </summary>
		string[] profileAddressFields = new string[] { StringResources.StringLookup.GetString(16512), StringResources.StringLookup.GetString(16528), StringResources.StringLookup.GetString(8500), StringResources.StringLookup.GetString(8470), StringResources.StringLookup.GetString(16540), StringResources.StringLookup.GetString(16564) };

		/// <summary>
		/// Each data set below is a separate empty instance created per control, so filling one
		/// does not affect the others.
		/// </summary>
		System.Data.DataSet sendToRolesDataSet = new System.Data.DataSet();

		System.Data.DataSet addUsersRolesDataSet = new System.Data.DataSet();


		System.Data.DataSet sendToUsersDataSet = new System.Data.DataSet();

		System.Data.DataSet postSettingsDataSet = new System.Data.DataSet();

		System.Data.DataSet additionalDataSet = new System.Data.DataSet();

		System.Data.DataSet customFieldsData = new System.Data.DataSet();

		/// <summary>
		/// Typed lists start empty and are owned by this control instance.
		/// </summary>
		List<CustomFieldsParentHiddenField> parentHiddenFields = new List<CustomFieldsParentHiddenField>();

		List<CFLastTriggerdByList> TriggeredByItems = new List<CFLastTriggerdByList>();

		List<string> UploadFieldNames = new List<string>();


		/// <summary>
		/// Starts empty; code elsewhere may assign script text before it is used.
		/// </summary>
		string includeRegistrationDatePickerJS = string.Empty;

		/// <summary>
		/// Minimal private pair type with public fields and no validation; Key and Value are both
		/// null until assigned.
		/// </summary>
		private class NameValuePair
		{
			public string Key;
			public string Value;
		}
		/// <summary>
		/// Holds NameValuePair entries alongside UploadFieldNames, which stores only names.
		/// </summary>
		List<NameValuePair> UploadFields = new List<NameValuePair>();

		/// <summary>
		/// Controls collected in this list are held by this instance between the steps that use
		/// them.
		/// </summary>
		List<System.Web.UI.Control> StartupControls = new List<System.Web.UI.Control>();

		/// <summary>
		/// These export names and the connection data source are fixed per instance by the lookup
		/// at construction time.
		/// </summary>
		string registrantsExportFileName = StringResources.StringLookup.GetString(36954);
		string accessExportFileName = StringResources.StringLookup.GetString(37006);
		string exportSheetName = StringResources.StringLookup.GetString(37062);
		string connectionStringDataSource = StringResources.StringLookup.GetString(37106);

		#endregion

		#region "Exporting"

		/// <summary>
		/// Lowercases the input with the current culture and tests it against two looked-up
		/// suffixes, returning true if either matches. A null value throws NullReferenceException,
		/// because ToLower is called on it before any check.
		/// </summary>
		private static bool EndsWithEitherSuffix(string value)
		{
			// ToLower runs twice, once for each EndsWith test, and EndsWith without a comparison
			// argument is culture-sensitive.
			return value.ToLower().EndsWith(StringResources.StringLookup.GetString(37114)) || value.ToLower().EndsWith(StringResources.StringLookup.GetString(37126));
		}
		/// <summary>
		/// Uses string.Equals, which is ordinal and case-sensitive, so only an exact name match
		/// returns true; a null MethodInfo throws.
		/// </summary>
		private static bool HasMethodNamed(MethodInfo value)
		{
			return value.Name.Equals(StringResources.StringLookup.GetString(37136));
		}
		public partial class ExcelWriter : IDisposable
		{
			/// <summary>
			/// Single writer shared by every method below; the constructor sets it and Close clears
			/// it to null, and after that every public writing method throws NotSupportedException.
			/// </summary>
			private XmlWriter xmlWriter;
			/// <summary>
			/// Static readonly and never assigned here, so it holds default(DateTime).
			/// </summary>
			private static readonly DateTime defaultDate;

			/// <summary>
			/// A null or empty file name throws a plain Exception before anything is created;
			/// otherwise XmlWriter.Create opens or overwrites the file with indented output.
			/// </summary>
			public ExcelWriter(string outputFileName)
			{
				if (!string.IsNullOrEmpty(outputFileName))
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					xmlWriter = XmlWriter.Create(outputFileName, settings);
				}
				else
				{
					throw new Exception(StringResources.StringLookup.GetString(37252));
				}
			}

			/// <summary>
			/// Closing twice is an error: the first call closes and nulls the writer, and a second
			/// call finds null and throws NotSupportedException.
			/// </summary>
			public void Close()
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close();
					xmlWriter = null;
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37306));
				}
			}

			/// <summary>
			/// Returns true only for a value that is neither null nor DBNull and whose ToString is
			/// non-empty. Traced: null gives false, DBNull.Value gives false, "" gives false, a
			/// single space gives true, and the integer 0 gives true because "0" has length 1.
			/// </summary>
			public static bool HasValue(object obj)
			{
				if (obj != null && obj != DBNull.Value)
				{
					string value = obj.ToString();
					if (0 < value.Length)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Writes a processing instruction, then opens the root element using the prefix, local
			/// name and namespace overload, and leaves it open. The style block is written
			/// immediately, so styles always come before any worksheet.
			/// </summary>
			public void WriteStartDocument()
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteProcessingInstruction(StringResources.StringLookup.GetString(37340), StringResources.StringLookup.GetString(37374));
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37418), StringResources.StringLookup.GetString(37426), StringResources.StringLookup.GetString(37446));

					WriteStyles();
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
				}
			}

			/// <summary>
			/// Closes one element, the innermost open one. It only closes the root if every
			/// worksheet has already been ended, so it must come after the last WriteEndWorksheet.
			/// </summary>
			public void WriteEndDocument()
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteEndElement();
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
				}
			}


			/// <summary>
			/// Writes a style element whose id attribute is the enum member name from
			/// cs.ToString(), with no child elements. Unlike the public methods it does nothing
			/// when the writer is null instead of throwing.
			/// </summary>
			private void WriteDefaultStyle(CellStyle cs)
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37596), StringResources.StringLookup.GetString(37446));
					// The attribute uses the same namespace as the element, so the writer
					// qualifies it with the same prefix.
					xmlWriter.WriteAttributeString(StringResources.StringLookup.GetString(36248), StringResources.StringLookup.GetString(37446), cs.ToString());
					xmlWriter.WriteEndElement();
				}
			}


			/// <summary>
			/// Same id element as WriteDefaultStyle, plus a nested child carrying the format string
			/// as an attribute. The inner WriteEndElement closes the child and the outer one closes
			/// the style, so the two calls must stay in this order.
			/// </summary>
			private void WriteFormattedStyle(CellStyle cs, string format)
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37596), StringResources.StringLookup.GetString(37446));
					xmlWriter.WriteAttributeString(StringResources.StringLookup.GetString(36248), StringResources.StringLookup.GetString(37446), cs.ToString());

					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37610), StringResources.StringLookup.GetString(37446));
					xmlWriter.WriteAttributeString(StringResources.StringLookup.GetString(37638), StringResources.StringLookup.GetString(37446), format);
					xmlWriter.WriteEndElement();

					xmlWriter.WriteEndElement();
				}
			}


			/// <summary>
			/// Opens one container element and writes five styles inside it: General with no
			/// format, then Number, DateTime, Currency and ShortDate, each with a looked-up format.
			/// Each style's id is its CellStyle name, so cells that refer to a style by id must use
			/// those names.
			/// </summary>
			private void WriteStyles()
			{
				if (xmlWriter != null)
				{

					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37654), StringResources.StringLookup.GetString(37446));

					WriteDefaultStyle(CellStyle.General);
					WriteFormattedStyle(CellStyle.Number, StringResources.StringLookup.GetString(37670));
					WriteFormattedStyle(CellStyle.DateTime, StringResources.StringLookup.GetString(37702));
					WriteFormattedStyle(CellStyle.Currency, StringResources.StringLookup.GetString(37730));
					WriteFormattedStyle(CellStyle.ShortDate, StringResources.StringLookup.GetString(37750));

					xmlWriter.WriteEndElement();
				}
			}

			/// <summary>
			/// Opens two nested elements: the worksheet, named by the argument, and an inner
			/// element inside it. Both stay open, so column definitions and other content written
			/// next land inside the inner element.
			/// </summary>
			public void WriteStartWorksheet(string name)
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37774), StringResources.StringLookup.GetString(37446));
					xmlWriter.WriteAttributeString(StringResources.StringLookup.GetString(18196), StringResources.StringLookup.GetString(37446), name);
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37796), StringResources.StringLookup.GetString(37446));
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
				}
			}

			/// <summary>
			/// Two WriteEndElement calls match the two elements opened by WriteStartWorksheet.
			/// Calling it without a matching start would close the root or fail inside XmlWriter.
			/// </summary>
			public void WriteEndWorksheet()
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
				}
			}


			/// <summary>
			/// Writes one empty column element whose width attribute comes from WriteValue, so the
			/// integer is written in the XmlWriter's invariant format, for example 120 gives "120".
			/// It must be called after WriteStartWorksheet so the element falls inside the open
			/// worksheet.
			/// </summary>
			public void WriteExcelColumnDefinition(int columnWidth)
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteStartElement(StringResources.StringLookup.GetString(37810), StringResources.StringLookup.GetString(37446));
					xmlWriter.WriteStartAttribute(StringResources.StringLookup.GetString(37826), StringResources.StringLookup.GetString(37446));
					xmlWriter.WriteValue(columnWidth);
					xmlWriter.WriteEndAttribute();
					xmlWriter.WriteEndElement();
				}
				else
				{
					throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
				}
			}
		}

		#endregion

	}
	#endregion
}
