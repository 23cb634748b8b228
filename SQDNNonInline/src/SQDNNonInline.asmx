<%@ WebService Language="C#" Class="SQDNNonInline" %>
