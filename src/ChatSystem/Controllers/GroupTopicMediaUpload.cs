/*
 * Saves files posted in a web form under the site's Content folders. Each file is routed by its
 * lower-cased extension to image, video or document handling. Images are decoded, turned upright
 * from their EXIF orientation tag, re-encoded in their own format and written to disk; videos and
 * documents are written byte for byte. Every saved file gets a name built from the current time, a
 * per-call counter, an id and a random number, and the names are joined with commas. Topic and
 * talent-post uploads hand that list to a repository, comment uploads return it, and the group
 * image upload records one picture and deletes the previous one. All paths go through
 * HttpContext.Current, so every method must run inside an ASP.NET request.
 */
using ActPal.Repository.Community;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ActPal.Repository.Member;

namespace ChatSystem.Controllers
{
    /// <summary>
    /// Holds no per-request data besides the random generator and the cached year, so one instance
    /// can handle several uploads in a row. Each public method repeats the same naming, folder and
    /// image steps, so a change to one branch usually has to be repeated in the others.
    /// </summary>
    public class GroupTopicMediaUpload
    {
        /// <summary>
        /// One generator per instance, shared by every file of every call on that instance, so
        /// files in one call take successive draws rather than reseeding each time.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Reads the clock again on every access; here it is only used once, to fill currYear.
        /// </summary>
        static DateTime currDate { get { return DateTime.Now; } }
        /// <summary>
        /// Captured once when the instance is built, while file names read DateTime.Now per file.
        /// An instance made late in one year and used in the next stores files in the older year's
        /// folder while their names begin with the newer year.
        /// </summary>
        string currYear = currDate.Year.ToString();
        // The types stored as documents (the list of Request_doc_upload), and the format an image is kept in by its extension.
        internal static readonly string[] documentTypes = { ".png", ".jpg", ".jpeg", ".doc", ".docx", ".xls", ".pdf", ".xlsx", ".vsdx", ".rtf", ".bmp", ".ppt", ".pptx", ".txt", ".mp3", ".wav" };
        /// <summary>
        /// Maps ".png" to PNG, ".gif" to GIF and every other extension, including ".jpg" and
        /// ".jpeg", to JPEG. The match is exact, so callers must pass the lower-cased extension
        /// with its leading dot, as every call here does.
        /// </summary>
        internal static ImageFormat imageFormat(string ext)
        {
            return ext == ".png" ? ImageFormat.Png : ext == ".gif" ? ImageFormat.Gif : ImageFormat.Jpeg;
        }

        /// <summary>
        /// Needs userid above zero and a non-null sequence, else returns "" without touching disk
        /// or the repository. Null entries and unknown extensions are skipped silently. Saved names
        /// have the form "year/fileNm", because files sit in a per-user, per-year folder. After the
        /// loop the list, topic id and media type go to the community repository, and its answer is
        /// returned, even when no file was saved and the list is empty.
        /// </summary>
        public string uploadTopicMedia(int userid, int TopicId, IEnumerable<HttpPostedFileBase> TopicImages, string MediaType)
        {
            if (userid > 0 && TopicImages != null)
            {
                // Comma-separated list of saved names; the empty string means nothing has been
                // added yet and decides whether a comma is needed.
                string imgName = "";
                // Counts only the files actually saved in this call and goes into each name, so
                // two files saved in the same second with the same random draw still differ.
                int i = 0;
                foreach (var image in TopicImages)
                {
                    if (image != null)
                    {
                        //always appending a random number so that duplication can't occur
                        string filename = image.FileName;
                        // GetExtension keeps the dot, and lower-casing lets "Photo.JPG" match
                        // ".jpg". A name with no extension yields "", which matches no branch, so
                        // that file is skipped.
                        var ext = System.IO.Path.GetExtension(filename).ToLower();

                        // The time text in "yyyy/MM/d HH:mm:ss" form loses its separators, then i,
                        // userid, "_", a random number from 1 to 999998 and the extension follow.
                        // With i = 0, userid = 42 and a draw of 5071 for a PNG, the name is the
                        // time digits followed by "042_5071.png". The day has no leading zero, so
                        // name length varies.
                        string fileNm = string.Concat(DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", ""), i, userid, "_", rand.Next(1, 999999), ext);

                        // Checked before documentTypes, so ".png", ".jpg" and ".jpeg" take this
                        // path even though that list also holds them; ".bmp" is not here and is
                        // saved as a document, unchanged.
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif")
                        {
                            // If the user folder is missing, one call creates it together with its
                            // year subfolder, because CreateDirectory builds every missing parent.
                            if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/images/" + userid)))
                            {
                                // Creates the user folder and the year folder beneath it in one
                                // step.
                                System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/images/" + userid + "/" + currYear));
                            }
                            else
                            {
                                // The user folder exists, but the current year's folder may not
                                // yet.
                                if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/images/" + userid + "/" + currYear)))
                                {
                                    System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/images/" + userid + "/" + currYear));
                                }
                            }
                            // filename now holds the full physical path on disk instead of the
                            // client's file name.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/images/" + userid + "/" + currYear), fileNm);


                            // The buffer is sized from the length the request reports for this
                            // file.
                            byte[] readimgBuffer = new byte[image.ContentLength];
                            image.InputStream.Read(readimgBuffer, 0, image.ContentLength);

                            // Decoding from the in-memory copy keeps the request stream free.
                            // Bytes that are not a valid image make FromStream throw, which ends
                            // the whole call; files already saved by earlier iterations stay on
                            // disk.
                            Image orginalImage = Image.FromStream(new MemoryStream(readimgBuffer));

                            #region for SERVER PUBLISHED

                            #region Manage Image
                            // 0x0112 is the standard EXIF Orientation tag; only the first byte of
                            // its value is read.
                            const int EXIF_ORIENTATION_ID = 0x0112;
                            // Images without the tag, such as most PNG and GIF files, are kept as
                            // decoded.
                            if (orginalImage.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                            {
                                // get the value of the orientation property
                                int orientationValue = orginalImage.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];
                                // Value 8 is turned 270 degrees clockwise, 3 by 180 and 6 by 90
                                // clockwise. Any other value, including 1 and the mirrored cases,
                                // leaves the image as it is.
                                if (orientationValue == 8)
                                {
                                    // 8 represent a 90 degree rotated image
                                    orginalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                }
                                else if (orientationValue == 3) // 3 represent a 180 degree rotated image
                                {
                                    // Upside-down images are turned half a turn.
                                    orginalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (orientationValue == 6)// // 6 represent a 270 degree rotated image
                                {
                                    // Rotate90FlipNone turns clockwise.
                                    orginalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                            }
                            #endregion

                            // Copies the already rotated pixels into a fresh bitmap, whose width
                            // and height follow the rotation.
                            Bitmap bitmap = new Bitmap(orginalImage);

                            // to save to stream
                            MemoryStream outStream = new MemoryStream();
                            // Re-encodes in the format chosen from the extension, so a PNG stays
                            // PNG and a JPEG stays JPEG.
                            bitmap.Save(outStream, imageFormat(ext));
                            // Rewound so the following Read starts at the first encoded byte.
                            outStream.Position = 0;
                            // The array is one byte longer than the encoded stream.
                            byte[] data = new byte[outStream.Length + 1];
                            // Leaves the stream position at its end.
                            outStream.Read(data, 0, data.Length);
                            // Rewinding again is needed because the Read above moved the position
                            // to the end, and FromStream must start at the first byte.
                            outStream.Position = 0;

                            // Decodes the re-encoded bytes, so the image's raw format is the one
                            // chosen by imageFormat.
                            Image newImage = Image.FromStream(outStream);
                            // Save with only a path writes in the image's raw format, which here
                            // is the format chosen from the extension.
                            newImage.Save(filename);
                            // Releases the GDI+ handles of all three images once the file is
                            // written.
                            newImage.Dispose(); bitmap.Dispose(); orginalImage.Dispose();
                            #endregion

                            // The first entry gets no leading comma; every later one is prefixed
                            // with a comma.
                            if (imgName == "")
                            {
                                // For two saved images the list grows from "year/a.png" to
                                // "year/a.png,year/b.jpg".
                                imgName = imgName + currYear + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + currYear + "/" + fileNm;
                            }

                            // Counted only after a successful save, so skipped files leave no gaps
                            // in the counter.
                            i++;
                        }
                        else if (ext == ".webm" || ext == ".flv" || ext == ".vob" || ext == ".ogg" || ext == ".avi" || ext == ".mov" ||
                            ext == ".wmv" || ext == ".mp4" || ext == ".3gp")
                        {
                            // Videos use the same user and year folder scheme under "videos".
                            if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/videos/" + userid)))
                            {
                                System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/videos/" + userid + "/" + currYear));
                            }
                            else
                            {
                                if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/videos/" + userid + "/" + currYear)))
                                {
                                    System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/videos/" + userid + "/" + currYear));
                                }
                            }
                            // The video is stored as uploaded, with no decoding or re-encoding.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/videos/" + userid + "/" + currYear), fileNm);

                            // SaveAs writes the posted bytes directly to the generated path.
                            image.SaveAs(filename);

                            // Same list rule as for images, so images, videos and documents share
                            // one list in upload order.
                            if (imgName == "")
                            {
                                imgName = imgName + currYear + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + currYear + "/" + fileNm;
                            }

                            // Videos count toward i like images.
                            i++;
                        }
                        else if (documentTypes.Contains(ext))
                        {
                            // Reached for ".bmp", office formats, ".pdf", ".txt", ".rtf", ".vsdx",
                            // ".mp3" and ".wav"; the image extensions in this list never get here.
                            if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/documents/" + userid)))
                            {
                                System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/documents/" + userid + "/" + currYear));
                            }
                            else
                            {
                                if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/documents/" + userid + "/" + currYear)))
                                {
                                    System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/documents/" + userid + "/" + currYear));
                                }
                            }
                            // Documents get the same generated name, so the client's original name
                            // is not kept.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/documents/" + userid + "/" + currYear), fileNm);

                            // The document is stored as uploaded.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + currYear + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + currYear + "/" + fileNm;
                            }

                            // Documents count toward i like the other types.
                            i++;
                        }
                    }
                }

                // The repository gets the whole comma list in one call and its string is passed
                // back unchanged.
                return new Community_Repository().uploadTopicMedia(userid, TopicId, imgName, MediaType);
            }
            else
            {
                // Returned when userid is not positive or no sequence was posted.
                return "";
            }
        }

        /// <summary>
        /// Needs TopicId above zero and a non-null array, else returns "". Unlike uploadTopicMedia
        /// it also skips empty files. Every type is saved in one folder per topic, with no year
        /// folder, and the list is returned to the caller instead of being sent to a repository.
        /// </summary>
        public string uploadTopicCommentMedia(int TopicId, System.Web.HttpPostedFileBase[] TopicCommMedia)
        {
            if (TopicId > 0 && TopicCommMedia != null)
            {
                // Collects names as "/first,second,...": only the first entry carries a leading
                // slash.
                string imgName = "";

                // Counts saved files only and is part of each name.
                int i = 0;
                foreach (var image in TopicCommMedia)
                {
                    // A file with zero length is skipped before any folder is made.
                    if (image != null && image.ContentLength > 0)
                    {
                        //always appending a random number so that duplication can't occur
                        string filename = image.FileName;
                        var ext = System.IO.Path.GetExtension(filename).ToLower();

                        // Same pattern as topic media but with TopicId in place of the user id and
                        // a random number from 1 to 998; hyphens are also stripped from the time
                        // text.
                        string fileNm = string.Concat(DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace("-", "").Replace(" ", "").Replace(":", "").Replace("PM", ""), i, TopicId, "_", rand.Next(1, 999), ext);
                        // Runs before the extension check, so a file of an unknown type still
                        // creates the topic's folder even though it is not saved.
                        if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/CommentMedia/" + TopicId)))
                        {
                            System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/CommentMedia/" + TopicId));
                        }
                        // Images are decoded, rotated and re-encoded exactly as in
                        // uploadTopicMedia.
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif")
                        {
                            // All comment media, whatever its type, lands directly in the topic's
                            // folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/CommentMedia/" + TopicId), fileNm);


                            // Whole upload read into memory using the reported length.
                            byte[] readimgBuffer = new byte[image.ContentLength];
                            image.InputStream.Read(readimgBuffer, 0, image.ContentLength);

                            // Invalid image bytes throw here and end the call.
                            Image orginalImage = Image.FromStream(new MemoryStream(readimgBuffer));

                            #region for SERVER PUBLISHED

                            #region Manage Image
                            // Same EXIF orientation handling as for topic images.
                            const int EXIF_ORIENTATION_ID = 0x0112;
                            // Only images that carry the tag are rotated.
                            if (orginalImage.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                            {
                                // get the value of the orientation property
                                int orientationValue = orginalImage.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];
                                // Values other than 8, 3 and 6 leave the image unrotated.
                                if (orientationValue == 8)
                                {
                                    // 8 represent a 90 degree rotated image
                                    orginalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                }
                                else if (orientationValue == 3) // 3 represent a 180 degree rotated image
                                {
                                    // Half turn for value 3.
                                    orginalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (orientationValue == 6)// // 6 represent a 270 degree rotated image
                                {
                                    // Quarter turn clockwise for value 6.
                                    orginalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                            }
                            #endregion

                            // Fresh bitmap from the rotated image.
                            Bitmap bitmap = new Bitmap(orginalImage);

                            // to save to stream
                            MemoryStream outStream = new MemoryStream();
                            // Encoding picked by imageFormat from the extension.
                            bitmap.Save(outStream, imageFormat(ext));
                            // Rewound before the Read.
                            outStream.Position = 0;
                            byte[] data = new byte[outStream.Length + 1];
                            outStream.Read(data, 0, data.Length);
                            // Rewound again so FromStream reads from the start.
                            outStream.Position = 0;

                            Image newImage = Image.FromStream(outStream);
                            // Written in the raw format of the re-decoded image.
                            newImage.Save(filename);
                            // Frees the three images after the write.
                            newImage.Dispose(); bitmap.Dispose(); orginalImage.Dispose();
                            #endregion

                            // The first entry has no comma before it.
                            if (imgName == "")
                            {
                                // With two files saved the result reads "/a.png,b.mp4": the slash
                                // is added before the first name only.
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                // Later names are appended after a comma with no slash.
                                imgName = imgName + "," + fileNm;
                            }

                            // Only saved images advance the counter.
                            i++;
                        }
                        else if (ext == ".webm" || ext == ".flv" || ext == ".vob" || ext == ".ogg" || ext == ".avi" || ext == ".mov" ||
                            ext == ".wmv" || ext == ".mp4" || ext == ".3gp")
                        {

                            // Videos share the topic folder with images and documents.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/CommentMedia/" + TopicId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            // Same list rule as for images.
                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Videos also advance the counter.
                            i++;
                        }
                        else if (documentTypes.Contains(ext))
                        {
                            // Documents go to the same topic folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/CommentMedia/" + TopicId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Documents also advance the counter.
                            i++;
                        }
                    }
                }

                // The comma list goes back to the caller, which is responsible for storing it.
                return imgName;
            }
            // Returned for a non-positive TopicId or a missing array.
            return "";
        }

        /// <summary>
        /// Saves one group picture and records it through the community repository. Answers "-1"
        /// when GroupId is not positive, no file is posted, the extension is not an image, or the
        /// repository answer is not "1". On success it deletes the previous picture and returns the
        /// new name as "/fileNm".
        /// </summary>
        public string uploadGroupImage(int memId, int GroupId, string currImage, System.Web.HttpPostedFileBase GroupImg)
        {
            if (GroupId > 0 && GroupImg != null)
            {
                // With a single file this ends up as "/" followed by the generated name.
                string imgName = "";

                // Stays 0 here, so the digit after the time text is always 0.
                int i = 0;
                if (GroupImg != null)
                {
                    //always appending a random number so that duplication can't occur
                    string filename = GroupImg.FileName;
                    var ext = System.IO.Path.GetExtension(filename).ToLower();

                    // GroupId takes the place of the user id in the name; the random part runs
                    // from 1 to 998.
                    string fileNm = string.Concat(DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace("-", "").Replace(" ", "").Replace(":", "").Replace("PM", ""), i, GroupId, "_", rand.Next(1, 999), ext);

                    // The group's folder is created before the type check, so a rejected file
                    // still leaves the folder in place.
                    if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/GroupProfile/" + GroupId)))
                    {
                        System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/Group-Media/GroupProfile/" + GroupId));
                    }
                    // Only ".jpg", ".jpeg", ".png" and ".gif" are accepted; documents and videos
                    // are refused.
                    if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif")
                    {
                        // Path inside the group's profile folder.
                        filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Group-Media/GroupProfile/" + GroupId), fileNm);


                        // Whole upload read into memory using the reported length.
                        byte[] readimgBuffer = new byte[GroupImg.ContentLength];
                        GroupImg.InputStream.Read(readimgBuffer, 0, GroupImg.ContentLength);

                        // Invalid image bytes throw here, before the repository is reached.
                        Image orginalImage = Image.FromStream(new MemoryStream(readimgBuffer));

                        #region Manage Image
                        // Same EXIF orientation handling as the other image uploads.
                        const int EXIF_ORIENTATION_ID = 0x0112;
                        if (orginalImage.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                        {
                            // get the value of the orientation property
                            int orientationValue = orginalImage.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];
                            // 8 turns 270 degrees clockwise, 3 half a turn, 6 90 degrees
                            // clockwise.
                            if (orientationValue == 8)
                            {
                                // 8 represent a 90 degree rotated image
                                orginalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            }
                            else if (orientationValue == 3) // 3 represent a 180 degree rotated image
                            {
                                orginalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            }
                            else if (orientationValue == 6)// // 6 represent a 270 degree rotated image
                            {
                                orginalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            }
                        }
                        #endregion

                        // Fresh bitmap from the rotated image.
                        Bitmap bitmap = new Bitmap(orginalImage);

                        // to save to stream
                        MemoryStream outStream = new MemoryStream();
                        // Encoded in the format picked from the extension.
                        bitmap.Save(outStream, imageFormat(ext));
                        outStream.Position = 0;
                        byte[] data = new byte[outStream.Length + 1];
                        outStream.Read(data, 0, data.Length);
                        // Rewound so FromStream reads from the start.
                        outStream.Position = 0;

                        Image newImage = Image.FromStream(outStream);
                        // Written to disk before the repository is called.
                        newImage.Save(filename);
                        // Frees the three images after the write.
                        newImage.Dispose(); bitmap.Dispose(); orginalImage.Dispose();

                        // Always true here, since this is the only file, so the result is "/" plus
                        // the name.
                        if (imgName == "")
                        {
                            imgName = imgName + "/" + fileNm;
                        }
                        else
                        {
                            imgName = imgName + "," + fileNm;
                        }
                        i++;
                    }
                    else
                    {
                        // Rejects a non-image before anything is written or recorded.
                        return "-1";
                    }
                }
                // memId is used only here, never in the folder path.
                string msg = new Community_Repository().uploadGroupImage(memId, GroupId, imgName);
                // Only the exact string "1" counts as success; any other answer falls through to
                // "-1".
                if (msg == "1")
                {
                    // GroupId and currImage are joined directly, so currImage must begin with "/"
                    // as this method's result does: GroupId 7 and "/old.png" give
                    // ".../GroupProfile/7/old.png". A null or empty currImage points at the folder
                    // itself, and File.Exists is false for a folder, so nothing is deleted.
                    if(System.IO.File.Exists(HttpContext.Current.Server.MapPath("~/Content/Group-Media/GroupProfile/" + GroupId+currImage)))
                    {
                        System.IO.File.Delete(HttpContext.Current.Server.MapPath("~/Content/Group-Media/GroupProfile/" + GroupId+currImage));
                    }

                    // The new name, with its leading slash, goes back so the caller can pass it in
                    // as currImage next time.
                    return imgName;
                }
            }
            // Shared failure answer for bad input and for an unsuccessful repository call.
            return "-1";
        }

        /// <summary>
        /// Needs TalentPostId above zero and a non-null array; memId is not checked. Files go to
        /// one folder per member, not per post, while the post id appears in each name. The list is
        /// sent to the talent-post repository together with the post and member ids, and its answer
        /// is returned.
        /// </summary>
        public string uploadTalentMedia(int memId, int TalentPostId, System.Web.HttpPostedFileBase[] TopicCommMedia)
        {
            if (TalentPostId > 0 && TopicCommMedia != null)
            {
                // Collects "/first,second,...": a leading slash on the first entry only.
                string imgName = "";

                int i = 0;
                foreach (var image in TopicCommMedia)
                {
                    // Null and zero-length files are skipped.
                    if (image != null && image.ContentLength > 0)
                    {
                        //always appending a random number so that duplication can't occur
                        string filename = image.FileName;
                        var ext = System.IO.Path.GetExtension(filename).ToLower();

                        // The post id, not the member id, appears in the name.
                        string fileNm = string.Concat(DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace("-", "").Replace(" ", "").Replace(":", "").Replace("PM", ""), i, TalentPostId, "_", rand.Next(1, 999), ext);
                        // The folder is keyed by memId, so one member's posts share it.
                        if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/TalentPost/PostMedia/" + memId)))
                        {
                            System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/TalentPost/PostMedia/" + memId));
                        }
                        // Images get the same decoding, rotation and re-encoding as the other
                        // uploads.
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif")
                        {
                            // Path inside the member's folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/PostMedia/" + memId), fileNm);


                            // Whole upload read into memory using the reported length.
                            byte[] readimgBuffer = new byte[image.ContentLength];
                            image.InputStream.Read(readimgBuffer, 0, image.ContentLength);

                            // Invalid image bytes throw and end the call.
                            Image orginalImage = Image.FromStream(new MemoryStream(readimgBuffer));

                            #region for SERVER PUBLISHED

                            #region Manage Image
                            // Same EXIF orientation handling.
                            const int EXIF_ORIENTATION_ID = 0x0112;
                            if (orginalImage.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                            {
                                // get the value of the orientation property
                                int orientationValue = orginalImage.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];
                                // 8, 3 and 6 are the only values acted on.
                                if (orientationValue == 8)
                                {
                                    // 8 represent a 90 degree rotated image
                                    orginalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                }
                                else if (orientationValue == 3) // 3 represent a 180 degree rotated image
                                {
                                    orginalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (orientationValue == 6)// // 6 represent a 270 degree rotated image
                                {
                                    orginalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                            }
                            #endregion

                            // Fresh bitmap from the rotated image.
                            Bitmap bitmap = new Bitmap(orginalImage);

                            // to save to stream
                            MemoryStream outStream = new MemoryStream();
                            // Encoding chosen from the extension.
                            bitmap.Save(outStream, imageFormat(ext));
                            outStream.Position = 0;
                            byte[] data = new byte[outStream.Length + 1];
                            outStream.Read(data, 0, data.Length);
                            // Rewound so FromStream reads from the start.
                            outStream.Position = 0;

                            Image newImage = Image.FromStream(outStream);
                            // Written in the re-decoded image's raw format.
                            newImage.Save(filename);
                            // Frees the three images after the write.
                            newImage.Dispose(); bitmap.Dispose(); orginalImage.Dispose();
                            #endregion

                            // The first name gets the leading slash.
                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Only saved files advance the counter.
                            i++;
                        }
                        else if (ext == ".webm" || ext == ".flv" || ext == ".vob" || ext == ".ogg" || ext == ".avi" || ext == ".mov" ||
                            ext == ".wmv" || ext == ".mp4" || ext == ".3gp")
                        {

                            // Videos share the member's folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/PostMedia/" + memId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Videos advance the counter too.
                            i++;
                        }
                        else if (documentTypes.Contains(ext))
                        {
                            // Documents share the member's folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/PostMedia/" + memId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Documents advance the counter too.
                            i++;
                        }
                    }
                }

                // The repository is called even when nothing was saved, with an empty list;
                // argument order is post id, then member id, then list.
                return new TalentPost_Repository().uploadTalentMedia(TalentPostId, memId, imgName);
            }
            else
            {
                // Returned for a non-positive post id or a missing array, without calling the
                // repository.
                return "";
            }
        }

        /// <summary>
        /// Works like uploadTopicCommentMedia, with one folder per talent post under the talent
        /// comment media folder. The result is the "/first,second" list, returned to the caller
        /// without a repository call.
        /// </summary>
        public string uploadTalentCommentMedia(int TalentPostId, System.Web.HttpPostedFileBase[] TopicCommMedia)
        {
            if (TalentPostId > 0 && TopicCommMedia != null)
            {
                // Collects names with a leading slash before the first entry only.
                string imgName = "";

                int i = 0;
                foreach (var image in TopicCommMedia)
                {
                    // Null and zero-length files are skipped.
                    if (image != null && image.ContentLength > 0)
                    {
                        //always appending a random number so that duplication can't occur
                        string filename = image.FileName;
                        var ext = System.IO.Path.GetExtension(filename).ToLower();

                        // Post id in the name, random part from 1 to 998.
                        string fileNm = string.Concat(DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace("-", "").Replace(" ", "").Replace(":", "").Replace("PM", ""), i, TalentPostId, "_", rand.Next(1, 999), ext);
                        // Created before the type check, so an unknown type still leaves the
                        // post's folder.
                        if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/Content/TalentPost/CommentMedia/" + TalentPostId)))
                        {
                            System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/Content/TalentPost/CommentMedia/" + TalentPostId));
                        }
                        // Images are decoded, rotated and re-encoded as in the other methods.
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif")
                        {
                            // Path inside the post's comment folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/CommentMedia/" + TalentPostId), fileNm);


                            // Whole upload read into memory using the reported length.
                            byte[] readimgBuffer = new byte[image.ContentLength];
                            image.InputStream.Read(readimgBuffer, 0, image.ContentLength);

                            // Invalid image bytes throw and end the call.
                            Image orginalImage = Image.FromStream(new MemoryStream(readimgBuffer));

                            #region for SERVER PUBLISHED

                            #region Manage Image
                            // Same EXIF orientation handling.
                            const int EXIF_ORIENTATION_ID = 0x0112;
                            if (orginalImage.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                            {
                                // get the value of the orientation property
                                int orientationValue = orginalImage.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];
                                // Only 8, 3 and 6 trigger a rotation.
                                if (orientationValue == 8)
                                {
                                    // 8 represent a 90 degree rotated image
                                    orginalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                }
                                else if (orientationValue == 3) // 3 represent a 180 degree rotated image
                                {
                                    orginalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (orientationValue == 6)// // 6 represent a 270 degree rotated image
                                {
                                    orginalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                            }
                            #endregion

                            // Fresh bitmap from the rotated image.
                            Bitmap bitmap = new Bitmap(orginalImage);

                            // to save to stream
                            MemoryStream outStream = new MemoryStream();
                            // Encoding chosen from the extension.
                            bitmap.Save(outStream, imageFormat(ext));
                            outStream.Position = 0;
                            byte[] data = new byte[outStream.Length + 1];
                            outStream.Read(data, 0, data.Length);
                            // Rewound so FromStream reads from the start.
                            outStream.Position = 0;

                            Image newImage = Image.FromStream(outStream);
                            // Written in the re-decoded image's raw format.
                            newImage.Save(filename);
                            // Frees the three images after the write.
                            newImage.Dispose(); bitmap.Dispose(); orginalImage.Dispose();
                            #endregion

                            if (imgName == "")
                            {
                                // With three files saved the result reads "/a.jpg,b.mp4,c.pdf".
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Only saved files advance the counter.
                            i++;
                        }
                        else if (ext == ".webm" || ext == ".flv" || ext == ".vob" || ext == ".ogg" || ext == ".avi" || ext == ".mov" ||
                            ext == ".wmv" || ext == ".mp4" || ext == ".3gp")
                        {

                            // Videos share the post's comment folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/CommentMedia/" + TalentPostId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Videos advance the counter too.
                            i++;
                        }
                        else if (documentTypes.Contains(ext))
                        {
                            // Documents share the post's comment folder.
                            filename = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/TalentPost/CommentMedia/" + TalentPostId), fileNm);

                            // Stored byte for byte.
                            image.SaveAs(filename);

                            if (imgName == "")
                            {
                                imgName = imgName + "/" + fileNm;
                            }
                            else
                            {
                                imgName = imgName + "," + fileNm;
                            }

                            // Documents advance the counter too.
                            i++;
                        }
                    }
                }

                // An empty string here means no file had a known type and a non-zero length.
                return imgName;
            }
            // Returned for a non-positive post id or a missing array.
            return "";
        }
    }
}
