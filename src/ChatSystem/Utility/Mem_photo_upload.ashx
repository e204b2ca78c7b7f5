<%@ WebHandler Class="ChatSystem.Utility.Mem_photo_upload" %>
