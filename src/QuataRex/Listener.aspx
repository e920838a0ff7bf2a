<%@ Page Language="C#" Inherits="QuataRex.Listener" %>
