<%@ WebHandler Class="ChatSystem.Utility.Request_doc_upload" %>
