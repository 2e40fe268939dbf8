/*
 * A web control shows one user's profile either read-only or as an edit form, keyed by Username
 * and chosen by Mode, both kept in ViewState so they survive postbacks. CreateChildControls builds
 * the tree: DisplayViewMode or DisplayEditMode fetches the user through Users.GetUserInfo and
 * interleaves literal table markup with labels, inputs and validators that have fixed IDs. On
 * postback the button handler rebuilds the children and finds those IDs. It copies their values
 * into a new User and passes it to Users.UpdateUserInfo, then redirects on success or shows the
 * hidden warning on failure. The form and the handler must agree on every ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebForums;
using WebForums.WebForumsObjects;

namespace WebForums.WebForumsControls
{
	/// <summary>
	/// Nested markup inside the control tag sets properties instead of becoming child controls; all
	/// children are built in code.
	/// </summary>
	[ParseChildren(true)]
	public class UserInfo : WebControl, INamingContainer
	{
		public UserInfo() {}

		/// <summary>
		/// Returns an empty string when never set, and CreateChildControls then builds no children.
		/// </summary>
		public string Username
		{
			get
			{
				return (ViewState["username"] == null) ? "" : ViewState["username"].ToString();
			}
			set
			{
				ViewState["username"] = value;
			}
		}

		private const bool _defaultEnableChangePassword = true;
		/// <summary>
		/// Falls back to _defaultEnableChangePassword, which is true, until a value is stored.
		/// </summary>
		public bool EnableChangePasswordOption
		{
			get
			{
				return (ViewState["enableChangePwd"] == null) ? _defaultEnableChangePassword : (bool)ViewState["enableChangePwd"];
			}
			set
			{
				ViewState["enableChangePwd"] = value;
			}
		}

		/// <summary>
		/// Defaults to View when unset; a value cast from outside the two defined members makes
		/// CreateChildControls throw.
		/// </summary>
		public UserInfoEditMode Mode
		{
			get
			{
				return (ViewState["editMode"] == null) ? UserInfoEditMode.View : (UserInfoEditMode)ViewState["editMode"];
			}
			set
			{
				ViewState["editMode"] = value;
			}
		}
	
		protected override void CreateChildControls()
		{
			// Without a username nothing is rendered, not even the beta message added below.
			if (Username.Length == 0)
				return;
			
			switch(Mode)
			{
				case UserInfoEditMode.View	:	DisplayViewMode();
												break;
				case UserInfoEditMode.Edit	:	DisplayEditMode();
												break;
				default						:	throw new Exception("The EditMode property contained an invalid value - one other than UserInfoEditMode.View or UserInfoEditMode.Edit");
			}

			this.Controls.Add(Globals.AddBetaMessage());
		}

		/// <summary>
		/// The edit form is one table: markup and server controls are appended in display order,
		/// and each input gets an ID that btnSubmit_Click later looks up with FindControl.
		/// </summary>
		private void DisplayEditMode()
		{
			// Start by retrieving a copy of the user's info
			string ImagePath = Globals.ImagePath;
			User user = null;
			try
			{
				user = Users.GetUserInfo(Username);
			}
			catch (UserNotFoundException)
			{
				HttpContext.Current.Response.Redirect(Globals.MessagesPath + "/UserDoesNotExist.aspx");
			}

			// The warning is hidden and placed first so it shows above the form; btnSubmit_Click
			// reveals it when Users.UpdateUserInfo returns false.
			Label lblInvalid = new Label();
			lblInvalid.CssClass = "warning";
			lblInvalid.Text = "<b>WARNING:</b> User information not updated.  You have entered an incorrect password.<br /><br />";
			lblInvalid.ID = "lblInvalidPassword";
			lblInvalid.Visible = false;
			this.Controls.Add(lblInvalid);

			AddHtmlLiteral("<table border=\"0\">\n\t<tr><td align=\"center\" colspan=\"2\" class=\"userInfoTitle\">\n\t\t");

			Label l = new Label();
			// The name is HTML-encoded because Label text is written out as it stands.
			l.Text = "Edit Information for " + HttpUtility.HtmlEncode(Username);
			this.Controls.Add(l);

			AddHtmlLiteral("\n\t</td></tr><tr><td align=\"right\" class=\"userInfoLabels\">Username:</td><td align=\"left\">\n\t\t");

			l = new Label();
			l.CssClass = "userInfoText";
			l.Text = HttpUtility.HtmlEncode(Username);
			this.Controls.Add(l);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Password:</td><td align=\"left\">\n\t\t");

			TextBox txt = new TextBox();
			txt.CssClass = "normalTextbox";
			txt.TextMode = TextBoxMode.Password;
			txt.MaxLength = 20;
			txt.ID = "txtPassword";
			txt.Columns = 15;
			this.Controls.Add(txt);

			// The current password is required on every submit, because btnSubmit_Click sends it
			// as user.Password for the provider to check.
			RequiredFieldValidator req = new RequiredFieldValidator();
			req.ControlToValidate = "txtPassword";
			req.Display = ValidatorDisplay.Dynamic;
			req.CssClass = "warning";
			req.ErrorMessage = "<br />You must enter your password to make any changes.";
			this.Controls.Add(req);

			AddHtmlLiteral("<br /><span class=\"normalItalic\">You must enter your password<br>to update your user information...</span>\n\t</td></tr>\n\t<tr><td align=\"center\" colspan=\"2\"><img src=\"" + ImagePath + "/hr.gif\" border=\"0\" align=\"center\" width=\"75%\" />\n\t</td></tr>\n\t<tr><td align=\"right\" class=\"userInfoLabels\">Email:</td><td align=\"left\">\n\t\t");

			txt = new TextBox();
			txt.CssClass = "normalTextbox";
			txt.MaxLength = 75;
			txt.Columns = 30;
			txt.Text = user.Email;
			txt.ID = "txtEmail";
			this.Controls.Add(txt);

			req = new RequiredFieldValidator();
			req.ControlToValidate = "txtEmail";
			req.Display = ValidatorDisplay.Dynamic;
			req.CssClass = "warning";
			req.ErrorMessage = "<br />You must supply a real email address.";
			this.Controls.Add(req);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Fake Email:</td><td align=\"left\">\n\t\t");

			txt = new TextBox();
			txt.CssClass = "normalTextbox";
			txt.MaxLength = 75;
			txt.Columns = 30;
			txt.ID = "txtFakeEmail";
			txt.Text = user.FakeEmail;
			this.Controls.Add(txt);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Homepage:</td><td align=\"left\">\n\t\t");

			txt = new TextBox();
			txt.CssClass = "normalTextbox";
			txt.MaxLength = 100;
			txt.Columns = 50;
			txt.ID = "txtUrl";
			txt.Text = user.Url;
			this.Controls.Add(txt);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Signature:</td><td align=\"left\">\n\t\t");

			txt = new TextBox();
			txt.CssClass = "normalTextbox";
			txt.MaxLength = 255;
			txt.Columns = 50;
			txt.Rows = 3;
			txt.ID = "txtSignature";
			txt.TextMode = TextBoxMode.MultiLine;
			txt.Text = user.Signature;
			this.Controls.Add(txt);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"center\" colspan=\"2\"><img src=\"" + ImagePath + "/hr.gif\" border=\"0\" align=\"center\" width=\"75%\" />\n\t</td></tr>\n\t<tr><td align=\"right\" class=\"userInfoLabels\">Forum View:</td><td align=\"left\">\n\t\t");

			ListBox lstBox = new ListBox();
			lstBox.Rows = 1;
			lstBox.ID = "lstForumView";
			lstBox.CssClass = "normalListbox";
			lstBox.Items.Add(new ListItem("Flat","0"));
			lstBox.Items.Add(new ListItem("Mixed","1"));
			lstBox.Items.Add(new ListItem("Threaded","2"));
			// The ForumView value converted to int is used as the list index, so the item order
			// must follow it; btnSubmit_Click maps the item values 0, 1 and 2 back.
			lstBox.Items[Convert.ToInt32(user.ForumView)].Selected = true;
			this.Controls.Add(lstBox);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Time Zone:</td><td align=\"left\">\n\t\t");

			lstBox = new ListBox();
			lstBox.CssClass = "normalListbox";
			lstBox.Rows = 1;
			lstBox.ID = "lstTimeZone";

			// Item values are whole-hour offsets as strings; btnSubmit_Click parses the chosen one
			// with Convert.ToInt32 into user.Timezone.
			lstBox.Items.Add(new ListItem("Hawaii (GMT -10)", "-10"));
			lstBox.Items.Add(new ListItem("Alaska (GMT -9)", "-9"));
			lstBox.Items.Add(new ListItem("Pacific Time (GMT -8)", "-8"));
			lstBox.Items.Add(new ListItem("Mountain Time (GMT -7)", "-7"));
			lstBox.Items.Add(new ListItem("Central Time (GMT -6)", "-6"));
			lstBox.Items.Add(new ListItem("Eastern Time (GMT -5)", "-5"));
			lstBox.Items.Add(new ListItem("Atlantic Time (GMT -4)", "-4"));
			lstBox.Items.Add(new ListItem("Brasilia Time (GMT -3)", "-3"));
			lstBox.Items.Add(new ListItem("Greenwich Mean Time (GMT +0)", "0"));
			lstBox.Items.Add(new ListItem("Central Europe Time (GMT +1)", "1"));
			lstBox.Items.Add(new ListItem("Eastern Europe Time (GMT +2)", "2"));
			lstBox.Items.Add(new ListItem("Middle Eastern Time (GMT +3)", "3"));
			lstBox.Items.Add(new ListItem("Abu Dhabi Time (GMT +4)", "4"));
			lstBox.Items.Add(new ListItem("Indian Time (GMT +5)", "5"));
			lstBox.Items.Add(new ListItem("Eastern China Time (GMT +8)", "8"));
			lstBox.Items.Add(new ListItem("Japan Time (GMT +9)", "9"));
			lstBox.Items.Add(new ListItem("Australian Time (GMT +10)", "10"));
			lstBox.Items.Add(new ListItem("Pacific Rim Time (GMT +11)", "11"));

			// The item is preselected by exact string match, so a stored Timezone of -5 selects
			// the item whose value is "-5".
			lstBox.Items.FindByValue(user.Timezone.ToString()).Selected = true;
			this.Controls.Add(lstBox);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Email Tracking:</td><td align=\"left\">\n\t\t");

			CheckBox cb = new CheckBox();
			cb.CssClass = "normalCheckbox";
			cb.ID = "chkEmailTracking";
			cb.Checked = user.TrackPosts;
			this.Controls.Add(cb);

			AddHtmlLiteral("<span class=\"normal\">Receive an email when someone replies to your posts.</span>\n\t</td></tr>\n\t<tr><td align=\"center\" colspan=\"2\"><img src=\"" + ImagePath + "/hr.gif\" border=\"0\" align=\"center\" width=\"75%\" />\n\t");

			CompareValidator comp;
			// The new-password boxes and their validators exist only when this flag is on;
			// btnSubmit_Click tests the same flag before looking them up.
			if (EnableChangePasswordOption)
			{
				AddHtmlLiteral("</td></tr>\n\t<tr><td align=\"right\" class=\"userInfoLabels\">New Password:</td><td align=\"left\">\n\t\t");

				txt = new TextBox();
				txt.CssClass = "normalTextbox";
				txt.TextMode = TextBoxMode.Password;
				txt.MaxLength = 20;
				txt.Columns = 15;
				txt.ID = "txtNewPassword";
				this.Controls.Add(txt);

				comp = new CompareValidator();
				comp.ControlToValidate = "txtNewPassword";
				comp.ControlToCompare = "txtConfirmNewPassword";
				comp.Display = ValidatorDisplay.Dynamic;
				// Client script is off, so the comparison runs on the server during postback and
				// shows up through Page.IsValid.
				comp.EnableClientScript = false;
				comp.Operator = ValidationCompareOperator.Equal;
				comp.CssClass = "warning";
				comp.ErrorMessage = "<br />Your new password and confirmed password are not equal.";
				this.Controls.Add(comp);

				AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" valign=\"top\" class=\"userInfoLabels\">Confirm New Password:</td><td align=\"left\">\n\t\t");

				txt = new TextBox();
				txt.CssClass = "normalTextbox";
				txt.TextMode = TextBoxMode.Password;
				txt.ID = "txtConfirmNewPassword";
				txt.MaxLength = 20;
				txt.Columns = 15;
				this.Controls.Add(txt);

				// A CompareValidator passes when its own box is empty, so this reverse check is
				// needed: with only the first one, a value typed in Confirm alone would be
				// accepted.
				comp = new CompareValidator();
				comp.ControlToValidate = "txtConfirmNewPassword";
				comp.ControlToCompare = "txtNewPassword";
				comp.Display = ValidatorDisplay.Dynamic;
				comp.Operator = ValidationCompareOperator.Equal;
				comp.EnableClientScript = false;
				comp.CssClass = "warning";
				comp.ErrorMessage = "<br />Your new password and confirmed password are not equal.";
				this.Controls.Add(comp);
			}

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"center\" colspan=\"2\">\n\t\t");
			
			Button btn = new Button();
			btn.CssClass = "normalButton";
			btn.Text = "Update User Information";
			btn.ToolTip = "Click to update your user information.  Be sure to enter your password first.";
			// The handler is attached whenever the children are built, so the button must be
			// recreated on postback for its click to be raised.
			btn.Click += new EventHandler(btnSubmit_Click);
			this.Controls.Add(btn);

			AddHtmlLiteral("</td></tr>\n</table>\n\n");
		}

		private void btnSubmit_Click(Object sender, EventArgs e)
		{
			// The children are built here if they are not already present, so the FindControl
			// calls below can find them.
			this.EnsureChildControls();
			
			// Make sure the user input was correct
			if (this.Page.IsValid == false)
				return;

			// With the option off or the new box empty, the current password is used as the new
			// one; Users.UpdateUserInfo then sees them equal and sends no change email.
			string strNewPassword = "";
			if (EnableChangePasswordOption)
				strNewPassword = ((TextBox) this.FindControl("txtNewPassword")).Text;

			// check to see if they entered a new password or not
			// if so, they want to update this password in the DB
			if (strNewPassword.Length == 0)
				strNewPassword = ((TextBox) this.FindControl("txtPassword")).Text;
			
			// The new User carries only the fields set below; its other properties keep their
			// defaults.
			User user = new User();
			user.Username = Username;
			user.Email = ((TextBox) this.FindControl("txtEmail")).Text;
			user.FakeEmail = ((TextBox) this.FindControl("txtFakeEmail")).Text;
			user.Url = ((TextBox) this.FindControl("txtUrl")).Text;
			user.Signature = ((TextBox) this.FindControl("txtSignature")).Text;
			user.TrackPosts = ((CheckBox) this.FindControl("chkEmailTracking")).Checked;
			user.Timezone = Convert.ToInt32(((ListBox) this.FindControl("lstTimeZone")).SelectedItem.Value);
			user.Password = ((TextBox) this.FindControl("txtPassword")).Text;
			// Any value other than 0 or 1 maps to Threaded.
			switch(Convert.ToInt32(((ListBox) this.FindControl("lstForumView")).SelectedItem.Value))
			{
				case 0	: user.ForumView = ForumViewOptions.Flat;
						  break;
				case 1	: user.ForumView = ForumViewOptions.Mixed;
						  break;
				default : user.ForumView = ForumViewOptions.Threaded;
						  break;
			}
			
			// On true the browser goes to the confirmation page; on false the form shows again
			// with the warning label revealed.
			if (Users.UpdateUserInfo(user, strNewPassword) == true)
				this.Context.Response.Redirect(Globals.MessagesPath + "UpdatedUserInfo.aspx");
			else
				((Label) this.FindControl("lblInvalidPassword")).Visible = true;
		}

		/// <summary>
		/// In the read-only profile the text the user entered is HTML-encoded, and the Email row
		/// shows FakeEmail, not the real address.
		/// </summary>
		private void DisplayViewMode()
		{
			// Start by retrieving a copy of the user's info
			User user = null;
			try
			{
				user = Users.GetUserInfo(Username);
			}
			catch (UserNotFoundException)
			{
				HttpContext.Current.Response.Redirect(Globals.MessagesPath + "/UserDoesNotExist.aspx");
			}

			AddHtmlLiteral("<table border=\"0\">\n\t<tr><td align=\"center\" colspan=\"2\">\n\t\t");
			
			Label l = new Label();
			l.CssClass = "userInfoTitle";
			l.Text = "User Information for " + HttpUtility.HtmlEncode(Username);
			this.Controls.Add(l);

			AddHtmlLiteral("\n\t</td></tr><tr><td align=\"right\" class=\"userInfoLabels\">Username:</td><td align=\"left\">\n\t\t");

			l = new Label();
			l.CssClass = "userInfoText";
			l.Text = HttpUtility.HtmlEncode(Username);
			this.Controls.Add(l);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" class=\"userInfoLabels\">Email:</td><td align=\"left\">\n\t\t");

			HyperLink h = new HyperLink();
			h.CssClass = "userInfoText";
			h.Text = HttpUtility.HtmlEncode(user.FakeEmail);
			h.NavigateUrl = "mailto:" + user.FakeEmail;
			this.Controls.Add(h);

			AddHtmlLiteral("\n\t</td></tr>\n\t<tr><td align=\"right\" class=\"userInfoLabels\">Homepage:</td><td align=\"left\">\n\t\t");

			h = new HyperLink();
			h.CssClass = "userInfoText";
			h.Text = HttpUtility.HtmlEncode(user.Url);
			// The link target is filtered by GetHomepageLink, so a rejected URL gives a link with
			// no target while its text still shows.
			h.NavigateUrl = GetHomepageLink(user.Url);
			this.Controls.Add(h);

			AddHtmlLiteral("\n\t</td></tr><tr><td align=\"right\" class=\"userInfoLabels\">Signature:</td><td align=\"left\">\n\t\t");

			l = new Label();
			l.CssClass = "userInfoText";
			l.Text = HttpUtility.HtmlEncode(user.Signature);
			this.Controls.Add(l);

			AddHtmlLiteral("\n\t</td></tr><tr><td align=\"right\" class=\"userInfoLabels\">User Since:</td><td align=\"left\">\n\t\t");

			l = new Label();
			l.CssClass = "userInfoText";
			l.Text = user.DateCreated.ToString();
			this.Controls.Add(l);

			AddHtmlLiteral("\n</td></tr>\n</table>");
		}

		/// <summary>
		/// The markup is written out unencoded, in the order the controls were added.
		/// </summary>
		private void AddHtmlLiteral(string strHtml)
		{
			this.Controls.Add(new LiteralControl(strHtml));
		}

		/// <summary>
		/// An absolute http or https URL is returned unchanged, and any other absolute scheme such
		/// as mailto yields an empty string. Text that is not an absolute URL is kept only if it
		/// has no colon, like a bare host name.
		/// </summary>
		private static string GetHomepageLink(string url)
		{
			// Null or empty input returns an empty target without trying to parse it.
			if (url == null || url.Length == 0)
				return "";

			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
				return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? url : "";

			// links without a scheme are kept as they are
			return (url.IndexOf(':') < 0) ? url : "";
		}
	}
}
