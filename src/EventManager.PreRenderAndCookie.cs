/*
 * Prepares the event manager page before rendering and keeps each user's list and filter state in
 * an encrypted per-user cookie. OnPreRender exits early when CanAccess is false. Otherwise it
 * registers the scripts and styles, builds the admin navigation HTML, and writes custom-field
 * state into hidden fields and startup scripts, which client code reads back on later requests.
 * SaveListStateCookie writes either the filter and ordering data or the list view data into one
 * cookie subkey, encrypted by Encrypt and then URL-encoded. Decrypt reverses Encrypt only when
 * given the same useHashing flag. ClearListStateCookie blanks both subkeys.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules.Settings;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;

using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke.Entities.Tabs;

namespace EvriRen.Modules.LanraVexNews
{
	public partial class EventManager : AdminModuleBase
	{
		#region "Event Handlers"
		/// <summary>
		/// Everything after the access check runs inside one try block. A failure at any step is
		/// logged, and the steps after it are skipped for this request, but rendering goes on.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			if (!CanAccess)
				return;

			try
			{
				UpdateArticleListState();
				// An empty template dropdown disables its button, so it can't be clicked with
				// nothing to act on.
				btnapprovalNeededEmailTemplate.Enabled = ddlapprovalNeededEmailTemplate.Items.Count > 0;

				// The control path is lowercased and then stripped of the module folder prefix.
				// For example, "DesktopModules/EventsManagement/Controls/" becomes "controls/".
				edsJquery.loadEdsJquery(Page, base._ControlPath.ToLower().Replace("desktopmodules/eventsmanagement/", ""), "js/eventmanager.js");

				ResourceManager resourceManager = new ResourceManager(Page);
				resourceManager.RegisterStyleSheet("js/jquery-ui/jquery-ui.css");
                resourceManager.RegisterStyleSheet("js/chosen/chosen.css");
				resourceManager.RegisterStyleSheet("js/jqModal.css");
                resourceManager.RegisterScript("js/jquery-ui/jquery-ui.js");
                resourceManager.RegisterScript("js/chosen/chosen.jquery.min.js");
				resourceManager.RegisterScript("js/timepicker/jquery.timepicker.min.js");
				resourceManager.RegisterScript("js/jqModal.js");
				resourceManager.RegisterScript(StringResources.StringLookup.XTeXSOS9RL(11014));

                // The thread culture name, such as "de-DE", is kept in selectedLang and passed to
                // both date pickers so they format dates for the same culture.
                selectedLang = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                resourceManager.LoadBootstrapDateTimePicker(selectedLang, true);
              
				resourceManager.LoadDatePicker(base.ControlPath.ToLower().Replace("desktopmodules/eventsmanagement/", ""), selectedLang);

				liTopAdminNavigation.Text = AdminTopButtons.GenerateHTML(PortalSettings, ModuleId, TabId, UserInfo, UserPermissions().AddEditCategories, UserPermissions().ApproveComments, false, ArticleFilter, base._ControlPath.ToLower().Replace("desktopmodules/eventsmanagement/", ""), NewsPortalSettings().UseAdminNoSkinUrl, NewsPortalSettings().CustomResxFolder);

                // Values are appended only on the first load. On a postback the hidden field comes
                // back with its posted value, and appending again would repeat every entry.
                if (!IsPostBack)
                {
                    if (this.parentHiddenFields.Count > 0)
                    {
						foreach (CustomFieldsParentHiddenField cfparenthiddenfield in parentHiddenFields)
						{
							if (cfparenthiddenfield.CustomFieldTypeID == (int)CustomFieldTypes.MultipleChoice)
							{
								// Control IDs follow "{group}_{field}_ddlControl", so group 3 and
								// field 40 give "3_40_ddlControl". Fields whose control isn't
								// found add nothing.
								DropDownList parentclientddl = (DropDownList)phCustomFields.FindControl(this.customFieldsTemplateGroupId + "_" + cfparenthiddenfield.CustomFieldID + "_ddlControl");
								if (parentclientddl != null)
								{
									// Each entry has the form "clientId=value;", so the client can
									// preselect the parent control by its rendered ID.
									hfParenSelectedValue.Value += parentclientddl.ClientID + "=" + cfparenthiddenfield.SelectedValue + ";";
								}
							}
							else if (cfparenthiddenfield.CustomFieldTypeID == (int)CustomFieldTypes.CheckBoxList)
							{
								CheckBoxList parentclientcbl = (CheckBoxList)phCustomFields.FindControl(this.customFieldsTemplateGroupId + "_" + cfparenthiddenfield.CustomFieldID + "_cbl");
								if (parentclientcbl != null)
								{
									// SelectedValues is '^'-separated. The entry is written only
									// when at least one non-empty value remains, and the raw
									// string is stored rather than the split list.
									string[] splitparentselectedvalues = cfparenthiddenfield.SelectedValues.Split("^".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
									if (splitparentselectedvalues.Length > 0)
									{
										hfParenSelectedValue.Value += parentclientcbl.ClientID + "=" + cfparenthiddenfield.SelectedValues + ";";
									}
								}
							}

						}
                    }
                }

				// Each entry begins with "|" and carries a "ddl_" or "cbl_" prefix so the client
				// can tell which kind of control triggered it. For example,
				// "|3_41_hfCFLastTriggerdByList|ddl_7".
				if (this.customFieldsTemplateGroupId != 0 && this.TriggeredByItems.Count > 0)
				{
                    foreach (CFLastTriggerdByList cflasttriggerbylist in this.TriggeredByItems)
                    {
                        if (cflasttriggerbylist.CustomFieldTypeID == (int)CustomFieldTypes.MultipleChoice)
                        {
                            hfCFLastTriggerdByList.Value += "|" + this.customFieldsTemplateGroupId + "_" + cflasttriggerbylist.TriggeredCustomFieldID + "_hfCFLastTriggerdByList|ddl_" + cflasttriggerbylist.TriggerdBySelectedValue;
                        }
                        else if (cflasttriggerbylist.CustomFieldTypeID == (int)CustomFieldTypes.CheckBoxList)
                        {
                            hfCFLastTriggerdByList.Value += "|" + this.customFieldsTemplateGroupId + "_" + cflasttriggerbylist.TriggeredCustomFieldID + "_hfCFLastTriggerdByList|cbl_" + cflasttriggerbylist.TriggerdBySelectedValues;
                        }
                    }
				}

                if (this.StartupControls.Count > 0)
                {
					// The startup key is the control's ClientID, so each control gets exactly one
					// call per request, even if it appears twice in the list.
					foreach (Control singledateuduc in this.StartupControls)
					{
						ScriptManager.RegisterStartupScript(singledateuduc, singledateuduc.GetType(), singledateuduc.ClientID, "IncludeRegistrationDatePicker('"+singledateuduc.ClientID+"');",true);
					}
					// The culture's short date pattern is lowercased and "yyyy" becomes "yy" to
					// fit the datepicker's format tokens. For example, "dd.MM.yyyy" becomes
					// "dd.mm.yy" and "M/d/yyyy" becomes "m/d/yy".
					this.includeRegistrationDatePickerJS = this.includeRegistrationDatePickerJS + "$('.registrationdatepicker').datepicker({showOn: 'button', buttonImage:'js/datepickr/calendar.gif', buttonImageOnly: true, dateFormat: '" + new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString()).DateTimeFormat.ShortDatePattern.ToLower().Replace("yyyy", "yy") + "' });";

                }

                if (this.UploadFieldNames.Count > 0)
                {
                    foreach (string buttonfuid in this.UploadFieldNames)
                    {
                        // The edit button runs client validation first and cancels the click when
                        // it fails. Only a valid page reaches simulatebuttonfunc with the file
                        // input's client ID.
                        HtmlInputButton registrationbtn = (HtmlInputButton)phCustomFields.FindControl(buttonfuid + "_btnEdit");
                        FileUpload registrationfu = (FileUpload)phCustomFields.FindControl(buttonfuid + "_btnUpload");
                        if (registrationbtn != null && registrationfu != null)
                        {
                            registrationbtn.Attributes.Add("onclick", "js:if (!Page_ClientValidate('')){ return false; } simulatebuttonfunc('" + registrationfu.ClientID + "');");
                        }
                    }
                }


                if (this.UploadFields.Count > 0)
                {
                    // This script attaches to the end of every asynchronous postback. It re-reads
                    // the '^'-separated "key=value" entries in hfUploadFieldState and, for each
                    // key whose cells exist, shows either the stored-file cell or the file-input
                    // cell. Server-side styles are not reapplied after a partial update, so the
                    // client does this instead.
                    this.includeRegistrationDatePickerJS = this.includeRegistrationDatePickerJS + "var prm = Sys.WebForms.PageRequestManager.getInstance(); prm.add_endRequest(function() { var uploadfieldstate = document.getElementById('" + this.hfUploadFieldState.ClientID + "').value; var keydataarray = uploadfieldstate.split('^'); for(i=0; i<keydataarray.length; i++) { if(keydataarray[i] != '' && keydataarray[i].indexOf('=') != -1) { var tempkeydata = keydataarray[i].split('='); var showspanclientid = tempkeydata[0] + 'show' + 'td'; if ((document.getElementById(showspanclientid) != null)){ var datacontainerclientid = tempkeydata[0] + 'data' + 'td';  var fuclientid = tempkeydata[0] + 'fu' + 'td'; $('#' + showspanclientid).attr('onclick', \"js:simulatebuttonfunc('\" + tempkeydata[0] + \"fu'+'td'" + ") ; \"); if (tempkeydata[1] != '') { $('#' + datacontainerclientid).show(); $('#' + fuclientid).hide(); } else { $('#' + datacontainerclientid).hide(); $('#' + fuclientid).show();} } }} var hfcffunoarray = $('#" + this.hfUploadFieldState.ClientID + "').val().split('^'); for(j = 0; j < hfcffunoarray.length; j++){ if(hfcffunoarray[j] != '' && hfcffunoarray[j].indexOf('=') != -1) { var tempkeydata1 = hfcffunoarray[j].split('='); if ((document.getElementById(tempkeydata1[0] + 'fu' + 'td') != null)){ if ($('#'+tempkeydata1[0] + 'data' + 'td').is(':hidden')) { var hfindexfuvalue = $('#" + this.hfUploadFieldState.ClientID + "').val().indexOf(tempkeydata1[0]+ '=')+2+tempkeydata1[0].length; var substrhfvalue = $('#" + this.hfUploadFieldState.ClientID + "').val().substring(hfindexfuvalue); if(substrhfvalue.indexOf('^') != -1){substrhfvalue = substrhfvalue.substring(0, substrhfvalue.indexOf('^'));} if(substrhfvalue == ''){ $('#' + tempkeydata1[0] + 'show' + 'td').hide(); $('#' + tempkeydata1[0] + 'fu' + 'td').show();} else { $('#' + tempkeydata1[0] + 'show' + 'td').show(); $('#' + tempkeydata1[0] + 'fu' + 'td').hide();}} else { $('#' + tempkeydata1[0] + 'show' + 'td').hide(); $('#' + tempkeydata1[0] + 'fu' + 'td').show();} } } } });";
					foreach (NameValuePair uploadfield in this.UploadFields)
					{
						// All four controls must be found before any handler is wired. If any one
						// is missing, that field is left untouched.
						HtmlInputButton registrationshowbtn = (HtmlInputButton)phCustomFields.FindControl(uploadfield.Value + "_btnRemove");
						HtmlInputButton registrationdeletebtn = (HtmlInputButton)phCustomFields.FindControl(uploadfield.Value + "_btnImageRemove");
						Panel registrationdataplaceholder = (Panel)phCustomFields.FindControl(uploadfield.Value + "_divUploadAndShowControlls");
						Panel registrationshowplaceholder = (Panel)phCustomFields.FindControl(uploadfield.Value + "_divUpload");
						if (registrationshowbtn != null && registrationdeletebtn != null && registrationdataplaceholder != null && registrationshowplaceholder != null)
						{
							// The show and remove buttons pass the same two panels in opposite
							// order, so one reveals the upload panel and the other hides it. The
							// remove handler returns false to suppress the default click.
							registrationshowbtn.Attributes.Add("onclick", "js:simulatebuttonfunc('" + uploadfield.Key + "', '" + registrationshowplaceholder.ClientID + "', '" + registrationdataplaceholder.ClientID + "');");
							registrationdeletebtn.Attributes.Add("onclick", "js:simulatebuttonfunc('" + uploadfield.Key + "', '" + registrationdataplaceholder.ClientID + "', '" + registrationshowplaceholder.ClientID + "'); return false;");



							// hfUploadFieldState lists the fields that hold a file as "|40;41;"
							// (LoadCustomFields): those show the file, the others the file input.
							String fieldpostbackvalue = hfUploadFieldState.Value.Replace("|", ";").Contains(";" + uploadfield.Key + ";") ? uploadfield.Key : String.Empty;
							// The value is empty when the key isn't listed. With a state of
							// "|40;41;" the search text is ";40;41;", so key 40 matches ";40;"
							// while key 4 doesn't, because the key must be delimited on both
							// sides.
							if (fieldpostbackvalue == String.Empty)
							{
								// Setting display on the server makes the first render match the
								// stored state before any script runs.
								registrationdataplaceholder.Style["display"] = "none";
								registrationshowplaceholder.Style["display"] = "inline";
							}
							else
							{
								registrationdataplaceholder.Style["display"] = "inline";
								registrationshowplaceholder.Style["display"] = "none";
							}

						}
					}
                }
			}
			catch (Exception ex)
			{
				// Exceptions are logged with the user and portal, not rethrown, so a failing step
				// doesn't stop the page.
				DataAccess.LogException(ex, StringResources.StringLookup.XTeXSOS9RL(14074), UserId, PortalSettings);
			}
		}

		/// <summary>
		/// The cookie is named from the user ID, so each user keeps separate state. Because the
		/// request's cookie is reused, the subkey not written in this call keeps its incoming
		/// value. saveFilterData chooses between the "NewsData" and "ListControlViewData" subkeys.
		/// </summary>
		private void SaveListStateCookie(bool saveFilterData)
		{


			HttpCookie UserCookie = HttpContext.Current.Request.Cookies.Get("LanraVexnews" + this.UserId.ToString() + "EventManagementData");

			if (UserCookie == null)
			{
				UserCookie = new HttpCookie("LanraVexnews" + this.UserId.ToString() + "EventManagementData");
			}

			if (saveFilterData)
			{

				// The payload is a '|'-separated list of "Name=value" parts, led by the user ID
				// entry. For example, a category filter of 12 adds "|Category=12".
				String tempdatatosave = "LanraVexnews=" + this.UserId.ToString();

				// Category and group filters need both the checkbox and a non-empty selection. The
				// publish, permission, featured and payed filters need only their checkbox.
				if (this.cbFilterByCategory.Checked && ddlFilterCategorySelect.SelectedValue != string.Empty)
				{
					tempdatatosave = tempdatatosave + "|Category=" + ddlFilterCategorySelect.SelectedValue;
                    // HasActiveFilters is only ever set to true here. Because the start date is
                    // always appended, it ends true whenever filter data is saved.
                    this.HasActiveFilters = true;
				}
                if (this.cbFilterByGroupOrAuthor.Checked && ddlFilterByGroupOrAuthor.SelectedValue != string.Empty)
                {
                    tempdatatosave = tempdatatosave + "|GroupOrUser=" + ddlFilterByGroupOrAuthor.SelectedValue;
                    this.HasActiveFilters = true;
                }
				if (this.cbFilterByPublish.Checked)
				{
					tempdatatosave = tempdatatosave + "|Publish=" + ddlFilterByPublish.SelectedValue;
                    this.HasActiveFilters = true;
				}

                if (this.cbFilterByPermissionsByArticle.Checked)
                {
                    tempdatatosave = tempdatatosave + "|Permissions=" + ddlFilterByPermissionsByArticle.SelectedValue;
                    this.HasActiveFilters = true;
                }


                if (this.cbFilterByFeatured.Checked)
				{
					tempdatatosave = tempdatatosave + "|Featured=" + ddlFilterByFeatured.SelectedValue;
                    this.HasActiveFilters = true;
				}

                if (this.cbFilterByPayed.Checked)
                {
                    tempdatatosave = tempdatatosave + "|Payed=" + ddlFilterByPayed.SelectedValue;
                    this.HasActiveFilters = true;
                }



				if (this.ddlOrderBy.SelectedValue != string.Empty)
				{
					tempdatatosave = tempdatatosave + "|OrderBy=" + ddlOrderBy.SelectedValue;
					tempdatatosave = tempdatatosave + "|OrderType=" + ddlOrderType.SelectedValue;
                    this.HasActiveFilters = true;
				}
				// Each order type is written only together with its order-by field. An empty
				// order-by drops both.
				if (this.ddlOrderBySecond.SelectedValue != string.Empty)
				{
					tempdatatosave = tempdatatosave + "|OrderBySecond=" + ddlOrderBySecond.SelectedValue;
					tempdatatosave = tempdatatosave + "|OrderTypeSecond=" + ddlOrderTypeSecond.SelectedValue;
                    this.HasActiveFilters = true;
				}

                DateTime StartDate;
                // A date is accepted only if it parses and lies within SqlDateTime's range. It is
                // truncated to midnight in the portal time zone and converted to UTC, so midnight
                // at UTC+2 becomes 22:00 UTC on the previous day.
                if (DateTime.TryParse(tbxFilterStartDate.Text, out StartDate) && SqlDateTime.MaxValue >= StartDate && SqlDateTime.MinValue <= StartDate)
                {
                    StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
                    StartDate = TimeZoneInfo.ConvertTimeToUtc(StartDate, PortalSettings.TimeZone);

                    // A conversion that leaves the SQL range falls back to today's UTC midnight,
                    // the same value used when parsing fails.
                    if (!(SqlDateTime.MaxValue >= StartDate && SqlDateTime.MinValue <= StartDate))
                    {
                        StartDate = DateTime.UtcNow;
                        StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
                    }
                }
                else
                {
                    StartDate = DateTime.UtcNow;
                    StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
                }

				// DateTime.ToString() uses the current culture's format, so whatever reads this
				// back must parse it under the same culture.
				tempdatatosave = tempdatatosave + "|StartDate=" + StartDate.ToString();
                this.HasActiveFilters = true;

                // Base64 can contain '+', '/' and '=', which would clash with cookie subkey
                // syntax, so the encrypted text is URL-encoded.
                UserCookie.Values["NewsData"] = System.Web.HttpUtility.UrlEncode(Encrypt(tempdatatosave, true));

				// A cookie absent from the request is added to the response, while an existing one
				// is replaced through SetCookie. No Expires is set, so the browser keeps it only
				// for the session.
				if (HttpContext.Current.Request.Cookies.Get("LanraVexnews" + this.UserId.ToString() + "EventManagementData") == null)
				{
					Response.Cookies.Add(UserCookie);
				}
				else
				{
					System.Web.HttpContext.Current.Response.SetCookie(UserCookie);
				}

			}
			else
			{
				String tempdatatosave = "LanraVexnews=" + this.UserId.ToString();

				int tempnumberofrowsint;
				// A row count that isn't an integer, such as an empty selection, falls back to 10.
				if (!int.TryParse(ddlEventListNumberOfRows.SelectedValue, out tempnumberofrowsint))
				{
					tempnumberofrowsint = 10;	
				}

                // ArticleID is written only when it is non-zero, and RecurringID only when it has
                // a value, so a missing part means none is selected.
                if (CurrentArticleInfo().ArticleID != 0)
                {
                    tempdatatosave = tempdatatosave + "|ArticleID=" + CurrentArticleInfo().ArticleID.ToString();
                }

                if (CurrentArticleInfo().RecurringID.HasValue)
                {
                    tempdatatosave = tempdatatosave + "|RecurringID=" + CurrentArticleInfo().RecurringID.ToString();
                }

				tempdatatosave = tempdatatosave + "|NumberOfRows=" + tempnumberofrowsint.ToString();

				// The page index is GridView's zero-based PageIndex.
				tempdatatosave = tempdatatosave + "|Page=" + gvArticleList.PageIndex.ToString();
                UserCookie.Values["ListControlViewData"] = System.Web.HttpUtility.UrlEncode(Encrypt(tempdatatosave, true));

				if (HttpContext.Current.Request.Cookies.Get("LanraVexnews" + this.UserId.ToString() + "EventManagementData") == null)
				{
					Response.Cookies.Add(UserCookie);
				}
				else
				{
					System.Web.HttpContext.Current.Response.SetCookie(UserCookie);
				}
			}

		}

        /// <summary>
        /// The UTF-8 bytes of the input are encrypted with TripleDES and returned as Base64. Any
        /// exception yields an empty string. Since even an empty input pads to one 8-byte block,
        /// which is 12 Base64 characters, an empty result always means failure.
        /// </summary>
        private string Encrypt(string inputString, bool useHashing)
        {
			string encryptedData = string.Empty;
            try
            {
                byte[] keyArray;
                byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(inputString);

                String key = "LanraVexnews";

                // With hashing, the first 24 of SHA-256's 32 bytes form a three-key TripleDES key.
                // Without it, the raw string bytes must be a legal TripleDES key length of 16 or
                // 24 bytes, or the Key setter throws and the result is empty.
                if (useHashing)
                {
                    SHA256CryptoServiceProvider hashsha = new SHA256CryptoServiceProvider();
                    byte[] keyHash = hashsha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                    hashsha.Clear();
                    keyArray = new byte[24];
                    Array.Copy(keyHash, keyArray, 24);
                }
                else
                {
                    keyArray = System.Text.Encoding.UTF8.GetBytes(key);
                }

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                // PKCS7 rounds the data up to a multiple of 8 bytes, so a 20-byte input becomes 24
                // bytes, or 32 Base64 characters. Decrypt must use the same mode and padding.
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateEncryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                tdes.Clear();


                encryptedData = Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
            catch
            {
            }

            return encryptedData;
        }

        /// <summary>
        /// Decrypt expects plain Base64 with no URL encoding, so callers must URL-decode stored
        /// values first. Bad Base64, a mismatched useHashing flag or a padding error all return an
        /// empty string.
        /// </summary>
        private string Decrypt(String inputString, bool useHashing)
        {
			String decryptedString = string.Empty;
            try
            {
                byte[] keyArray;
                byte[] toDecryptArray = Convert.FromBase64String(inputString);

                String key = "LanraVexnews";

                if (useHashing)
                {
                    SHA256CryptoServiceProvider hashsha = new SHA256CryptoServiceProvider();
                    byte[] keyHash = hashsha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                    hashsha.Clear();
                    keyArray = new byte[24];
                    Array.Copy(keyHash, keyArray, 24);
                }
                else
                {
                    keyArray = System.Text.Encoding.UTF8.GetBytes(key);
                }

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                tdes.Clear();
                decryptedString = System.Text.Encoding.UTF8.GetString(resultArray);
            }
            catch
            { 
            }
            return decryptedString;
        }

		/// <summary>
		/// Only a cookie sent with the request is cleared. Each subkey becomes the encryption of an
		/// empty string, which decrypts back to empty. The value is written without the UrlEncode
		/// step that SaveListStateCookie applies.
		/// </summary>
		private void ClearListStateCookie()
		{


			HttpCookie tempUserCookie = HttpContext.Current.Request.Cookies.Get("LanraVexnews" + this.UserId.ToString() + "EventManagementData");

			if (tempUserCookie != null)
			{
				tempUserCookie.Values["NewsData"] = Encrypt(String.Empty, true);
				tempUserCookie.Values["ListControlViewData"] = Encrypt(String.Empty, true);


				Response.Cookies.Add(tempUserCookie);
			}
		}



        #endregion


    }
}
