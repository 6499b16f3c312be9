<%@ WebHandler Language="C#" Class="CysaRix.SiteColumns.ImageUploadHandler, CysaRix.SiteColumns.ImageUpload" %>
