<%@ Page Language="C#" Inherits="QuataRex.Logger" %>
