<%@ WebService Language="C#" Class="CysaRix.ColumnDataAdapter.Lists, CysaRix.ColumnDataAdapter" %>
