<%@ WebHandler Class="ChatSystem.Utility.Request_photos_upload" %>
