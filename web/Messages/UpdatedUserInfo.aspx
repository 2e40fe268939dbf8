<%@ Page Language="C#" %>
Your user information has been updated.
