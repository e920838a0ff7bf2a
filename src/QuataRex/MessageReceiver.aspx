<%@ Page Language="C#" Inherits="QuataRex.MessageReceiver" %>
