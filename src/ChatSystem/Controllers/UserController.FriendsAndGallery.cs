/*
 * Actions for the signed-in member's profile picture, friends summary, photo gallery and albums,
 * and education record, mostly keyed by the id held in Session["UserID"]. The upload and education
 * actions put a new ChatSystemEntites into the shared dbcontext field and dispose it in a finally
 * block. Gallery and friend-list work is handed to repository objects. String-returning actions
 * answer "1" on success and the exception message on failure, so callers must test for "1". Stored
 * paths are app-relative so Server.MapPath can turn them back into disk paths.
 */
using Models;
using DBConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.Entity;
using System.Web.Mvc;
using ActPal.Repository.Member;
using ViewModels;
using System.IO;
using ChatSystem.Filter;
using System.Drawing;
namespace ChatSystem.Controllers
{
    public partial class UserController : Controller
    {
        /// <summary>
        /// Returns the new app-relative picture path, or an empty string when the request has no
        /// files or the "MyImages" file is empty.
        /// </summary>
        public JsonResult UploadProfilePic()
        {
            dbcontext = new ChatSystemEntites();
            string PathDB = string.Empty;
            try { 
            int userID=Convert.ToInt32(Session["UserID"].ToString());
            UserProfileModel locObjProfile =dbcontext.UserProfile.Where(u => u.Mem_ID==userID).FirstOrDefault();
            // Saved before the profile row is overwritten so the old picture file can be deleted
            // once the new path is committed.
            string prevImage = locObjProfile.Mem_photo;
            if (System.Web.HttpContext.Current.Request.Files.AllKeys.Any())
            {
               // Get the uploaded files
                HttpPostedFile file = System.Web.HttpContext.Current.Request.Files["MyImages"];
                if (file.ContentLength > 0)
                {
                   
                    byte[] binaryData = new Byte[file.ContentLength];
                    file.InputStream.Read(binaryData, 0, file.ContentLength);
                    Image originalImage= Image.FromStream(new MemoryStream(binaryData));
                    // 0x0112 is the EXIF Orientation tag; only its first byte is read. Values 3, 6
                    // and 8 are undone by rotation, and any other value leaves the image as is,
                    // e.g. 6 rotates 90 degrees clockwise.
                    if (originalImage.PropertyIdList.Contains(0x0112))
                    {
                        int rotationValue = originalImage.GetPropertyItem(0x0112).Value[0];
                        switch (rotationValue)
                        {
                            case 1: break; // no rotation needed
                            case 8:
                                originalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                break;
                            case 3:
                                originalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                break;
                            case 6:
                                originalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                break;
                        }
                    }

                    // Copying into a new Bitmap and saving it as JPEG writes the corrected
                    // orientation into the pixel data.
                    Bitmap myBitmap = new Bitmap(originalImage);
                     MemoryStream memoryStream = new MemoryStream();
                    myBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    //Set the position 
                    memoryStream.Position = 0;
                    //Initialize the byte array with the stream length 
                    byte[] rotatedPic = new byte[memoryStream.Length + 1];
                    //read the bytes from the stream 
                    memoryStream.Read(rotatedPic, 0, rotatedPic.Length);
                    // Rewinds again after the read so Image.FromStream decodes from the first
                    // byte.
                    memoryStream.Position = 0;

                    Image fileToUpload = Image.FromStream(memoryStream);
                    string fileExtension = Path.GetExtension(file.FileName);
                    // The timestamp is stripped of separators into a digit run (day unpadded),
                    // then "_" and the user id, so a user's uploads in different seconds get
                    // distinct names.
                    PathDB = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "")+"_"+Session["UserID"].ToString();
                    // BasePath is the disk location written to; PathDB becomes the web path stored
                    // in the profile and the session.
                    string BasePath = Server.MapPath("/Profile_Pics/") + PathDB + fileExtension;
                    PathDB = "/Profile_Pics/" + PathDB + fileExtension;
                    ViewBag.Msg = BasePath;
                    fileToUpload.Save(BasePath);
                    fileToUpload.Dispose();
                    myBitmap.Dispose();
                    originalImage.Dispose();
                    locObjProfile.Mem_photo = PathDB;
                    // Marking the whole entity Modified makes SaveChanges write every column, not
                    // only Mem_photo.
                    dbcontext.Entry(locObjProfile).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                    Session["ProfilePic"] = PathDB;
                    // Deletion runs only after SaveChanges succeeds, so a failed save leaves the
                    // previous file in place.
                    if (System.IO.File.Exists(Server.MapPath(prevImage)))
                    {
                        System.IO.File.Delete(Server.MapPath(prevImage));
                    }

                }
            }
            return Json(PathDB, JsonRequestBehavior.AllowGet);
            } finally { 
            if (dbcontext != null)
            { dbcontext.Dispose(); }
            }
        }
        /// <summary>
        /// Partial view data: friend count and how many friends have a birthday still ahead this
        /// calendar year.
        /// </summary>
        public ActionResult Friends()
        {
            int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
            dbcontext = new ChatSystemEntites();
            int Day=DateTime.Now.Day;
            int Month=DateTime.Now.Month;
            // Accepted requests (Status 1) may list the user on either side; the selector picks
            // the other member's id. The query stays deferred and is reused below as a subquery.
            var allIds=dbcontext.FreindRequest.Where(p=>p.Status==1 && (p.Mem_id1==userid || p.Mem_id2==userid)).Select(p=>p.Mem_id1==userid ? p.Mem_id2 : p.Mem_id1);
          
            ViewBag.allfrnCount =allIds.Count();
            // Counts dates from today to year end without wrapping: with today 10 May, a 10 May or
            // 1 December birthday counts, 9 May or 1 January does not. Friends with no date of
            // birth are skipped.
            ViewBag.commingbirthday=dbcontext.UserProfile.Where(u=>(allIds.Contains(u.Mem_ID) && u.Mem_ID!=userid) && (u.Mem_DOB!=null) && (u.Mem_DOB.Value.Month>Month || (u.Mem_DOB.Value.Month==Month && u.Mem_DOB.Value.Day>=Day))).Count();
            return PartialView();
        }
        public ActionResult AllFriends()
        {
            int memid = Convert.ToInt32(Session["UserID"]);
            List<FriendRequestViewModel> friendsListData = new UserRepository().getFriendsList(memid, "");
            return PartialView(friendsListData);
        }
        /// <summary>
        /// Any exception, including a non-numeric album value, makes the action return null.
        /// </summary>
        public ActionResult gallery()
        {
            try
            {
                var albumid = 0;
                var galleryRepository = new PhotoGalleryRepository();
                // A missing or non-positive album value leaves albumid at 0, and no album name is
                // set.
                if (Convert.ToInt32(Request.QueryString["album"]) > 0)
                {
                    albumid= Convert.ToInt32(Request.QueryString["album"]);
                    ViewBag.albumName = galleryRepository.getMemAlbumNameById(albumid);
                    ViewBag.albumid = albumid;
                }
                else
                {
                    ViewBag.albumid = 0;
                    
                }
                int userid = Convert.ToInt32(Session["UserID"].ToString());
                var photos = galleryRepository.getMemPhotosById(userid, albumid);
             
                // Photos are materialized and ordered newest first by date.
                return PartialView(photos.ToList().OrderByDescending(u => u.date));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Removes the photo record through the repository, then its file from the member's gallery
        /// folder.
        /// </summary>
        public string removeMemPhotosById(int photoId, string fileName)
        {
            try
            {
                int userid = Convert.ToInt32(Session["UserID"]);
                new PhotoGalleryRepository().removeMemPhotosById(photoId, userid, "Mem");
                // Path.GetFileName keeps only the name part of the client value, so the file
                // looked up is always inside this member's folder.
                fileName = "/Content/images/gallery-photo/" + userid + "/" + Path.GetFileName(fileName);
                if (System.IO.File.Exists(Server.MapPath(fileName)))
                {
                    System.IO.File.Delete(Server.MapPath(fileName));
                }
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public string coverAlbum(int coverId, int albumId)
        {
            try
            {
                new PhotoGalleryRepository().coverAlbum(coverId, albumId, Convert.ToInt32(Session["UserID"]));
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public string createMemAlbum(string albumName)
        {
            try
            {
                int userid = Convert.ToInt32(Session["UserID"]);
                new PhotoGalleryRepository().createMemAlbum(albumName, userid);
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Lists albums for the userId argument rather than the session user, newest first; url is
        /// passed to the view unchanged.
        /// </summary>
        public ActionResult _get_album_list(int userId, string url)
        {
            ViewBag.URL = url;
            var albums = new PhotoGalleryRepository().getMemAlbum(userId);
            return PartialView(albums.OrderByDescending(u => u.date).ToList());
        }
        public string updateMemAlbum(string albumName, int albumId)
        {
            try
            {
                new PhotoGalleryRepository().updateMemAlbum(albumName, albumId, Convert.ToInt32(Session["UserID"]));
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Stores a base64 PNG sent by the client as a gallery photo in the given album.
        /// </summary>
        public string saveClickImg(string imgSrc, string albumId)
        {
            try
            {
                var memId = Convert.ToInt32(Session["UserID"].ToString());
                string FilePath;
                
                Random rNumber = new Random();
                var dir = Server.MapPath("/Content/images/gallery-photo/");
                // Only the PNG data-URL prefix is removed; any other prefix leaves text that
                // FromBase64String rejects, and the exception message is returned.
                byte[] imageBytes = Convert.FromBase64String(imgSrc.Replace("data:image/png;base64,", ""));
                // Name is the separator-free timestamp, "_", a random number from 1 to 999998,
                // then the member id appended directly, with ".png".
                FilePath = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + "_" + rNumber.Next(1, 999999) + memId+".png";

                // The file is first written to the gallery root and moved into the member's folder
                // afterwards.
                FileStream fileOnDiskcropped = new
 FileStream(dir + "/" + FilePath, FileMode.OpenOrCreate, FileAccess.Write);
                System.IO.BinaryWriter writercropped = new System.IO.BinaryWriter(fileOnDiskcropped);
                writercropped.Write(imageBytes);
                writercropped.Flush();
                writercropped.Close();
                fileOnDiskcropped.Close();
                // For member id 0 no folder is created, so the move needs a "0" folder to exist
                // already.
                if (memId == 0)
                { memId = 0; }
                else
                {
                    string breakDir = "~/Content/images/gallery-photo/" + memId;
                    if (!Directory.Exists(Server.MapPath(breakDir)))
                    {
                        Directory.CreateDirectory(Server.MapPath(breakDir));
                    }
                }
                // The generated name is used as the search pattern; with no wildcards it matches
                // just the file written above, taken as filePaths[0].
                string[] filePaths = Directory.GetFiles(Server.MapPath("/Content/images/gallery-photo/"), FilePath);
                System.IO.File.Move(filePaths[0], Server.MapPath("/Content/images/gallery-photo/" + memId + "/" + FilePath));
                new PhotoGalleryRepository().add_member_photos(FilePath, memId, Convert.ToInt32(albumId), 1);
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        
        /// <summary>
        /// Shows the member's education row, or the view with no model when none exists; the
        /// context is disposed in the finally block.
        /// </summary>
        public ActionResult education()
        {
            dbcontext = new ChatSystemEntites();
            try
            {
                int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
                UserEducationModel locObjEdu = dbcontext.UserEducation.Where(u => u.Mem_ID == userid).FirstOrDefault();
                if (locObjEdu != null)
                {
                    return PartialView(locObjEdu);
                }
            }
            finally
            {
                if (dbcontext != null)
                { dbcontext.Dispose(); }
            }
            return PartialView();
        }
    }
}
