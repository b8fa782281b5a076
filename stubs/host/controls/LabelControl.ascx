<%@ Control Language="C#" AutoEventWireup="true" Inherits="DotNetNuke.UI.UserControls.LabelControl" %>
<%-- Stand-in for DNN's label control: the class renders the label and its help text. --%>
