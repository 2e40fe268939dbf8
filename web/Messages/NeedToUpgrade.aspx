<%@ Page Language="C#" %>
This edition of WebForums allows no more than five user accounts; please upgrade.
