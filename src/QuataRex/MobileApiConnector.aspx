<%@ Page Language="C#" Inherits="QuataRex.MobileApiConnector" %>
