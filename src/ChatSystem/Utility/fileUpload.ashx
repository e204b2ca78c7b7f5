<%@ WebHandler Class="ChatSystem.Utility.fileUpload" %>
