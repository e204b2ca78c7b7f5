<%@ WebHandler Class="ChatSystem.Utility.GroupTopicCommentMedia" %>
