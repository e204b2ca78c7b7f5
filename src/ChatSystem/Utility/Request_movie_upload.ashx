<%@ WebHandler Class="ChatSystem.Utility.Request_movie_upload" %>
