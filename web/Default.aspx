<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebForums" Namespace="WebForums.WebForumsControls" Assembly="WebForums" %>
<%@ Import Namespace="WebForums" %>
<script runat="server">
	// default.aspx?username=NAME&mode=edit shows the edit form, without mode the profile
	void Page_Load(object sender, EventArgs e)
	{
		if (this.IsPostBack == false)
		{
			this.userInfo.Username = this.Request.QueryString["username"];
			this.userInfo.Mode = (this.Request.QueryString["mode"] == "edit") ? UserInfoEditMode.Edit : UserInfoEditMode.View;
		}
	}
</script>
<html>
<head><title>WebForums: User Information</title></head>
<body>
	<form runat="server">
		<WebForums:UserInfo ID="userInfo" runat="server" />
	</form>
</body>
</html>
