<%@ Page Language="C#" %>
The user you asked for does not exist.
