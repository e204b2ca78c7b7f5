/*
 * Stores and reads a member's photo albums and the photos in them, one ChatSystemEntites per call.
 * Photos are returned with a photo_path of "{Mem_ID}/{Photo_Name}", so callers put the gallery
 * folder in front of it. An album's cover is the photo with its Cover_Photo_ID when that photo is
 * in the album, and otherwise its newest photo. Only database rows change here: removing an album
 * or photo leaves the files on disk for the caller to delete.
 */
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels;

namespace ActPal.Repository.Member
{
    /// <summary>A member's albums and photos; a photo's file is Content/images/gallery-photo/{Mem_ID}/{Photo_Name}.</summary>
    public class PhotoGalleryRepository
    {
        /// <summary>The member's photos, of one album or (albumId 0) all.</summary>
        public List<FileDataMemberViewModel> getMemPhotosById(int memId, int albumId, string type = "")
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // albumId 0 drops the album test and returns all of the member's photos; the path
                // is built in the query itself.
                return db.MemberPhoto.Where(p => p.Mem_ID == memId && (albumId == 0 || p.Album_ID == albumId)).Select(p => new FileDataMemberViewModel
                {
                    id = p.Photo_ID,
                    photo_path = p.Mem_ID + "/" + p.Photo_Name,
                    date = p.Photo_Date
                }).ToList();
            }
        }

        public string getMemAlbumNameById(int albumId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Answers null when no album has that id.
                return db.MemberAlbum.Where(a => a.Album_ID == albumId).Select(a => a.Album_Name).FirstOrDefault();
            }
        }

        /// <summary>The member's albums, each with its cover (else its latest photo) and its number of photos in count.</summary>
        public List<FileDataMemberViewModel> getMemAlbum(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.MemberAlbum.Where(a => a.Mem_ID == memId).ToList().Select(a =>
                {
                    // One query per album. Sorting the "is cover" flag in descending order puts
                    // the cover first, then the rest newest first. Example: with cover photo 5,
                    // older than photo 9, photo 5 comes first; when Cover_Photo_ID is unset or not
                    // in this album, the newest photo leads. count is the album's total number of
                    // photos.
                    var photos = db.MemberPhoto.Where(p => p.Album_ID == a.Album_ID).OrderByDescending(p => p.Photo_ID == a.Cover_Photo_ID).ThenByDescending(p => p.Photo_Date).ToList();
                    return new FileDataMemberViewModel
                    {
                        id = a.Album_ID,
                        mem_id = a.Mem_ID,
                        album_name = a.Album_Name,
                        photo_path = photos.Select(p => p.Mem_ID + "/" + p.Photo_Name).FirstOrDefault(),
                        date = a.Album_Date,
                        count = photos.Count
                    };
                }).ToList();
            }
        }

        public void createMemAlbum(string albumName, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The album's date is the server's local time at creation.
                db.MemberAlbum.Add(new MemberAlbumModel { Album_Name = albumName, Mem_ID = memId, Album_Date = DateTime.Now });
                db.SaveChanges();
            }
        }

        public void updateMemAlbum(string albumName, int albumId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // First throws InvalidOperationException when the album doesn't exist or isn't
                // memId's, so nothing is renamed.
                MemberAlbumModel album = db.MemberAlbum.First(a => a.Album_ID == albumId && a.Mem_ID == memId);
                album.Album_Name = albumName;
                db.SaveChanges();
            }
        }

        public void coverAlbum(int coverId, int albumId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                MemberAlbumModel album = db.MemberAlbum.First(a => a.Album_ID == albumId && a.Mem_ID == memId);
                // Any id is stored as is; getMemAlbum uses it only when a photo of this album has
                // that id.
                album.Cover_Photo_ID = coverId;
                db.SaveChanges();
            }
        }

        /// <summary>Removes the album and its photos' rows (the caller deletes the files).</summary>
        public void removeMemAlbumById(int albumId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Each photo row of the album is marked for removal, and the album row with them,
                // so all go in one SaveChanges.
                foreach (var p in db.MemberPhoto.Where(p => p.Album_ID == albumId).ToList())
                {
                    db.MemberPhoto.Remove(p);
                }
                // Find returns null for an unknown id, and Remove then throws
                // ArgumentNullException, so nothing is saved.
                db.MemberAlbum.Remove(db.MemberAlbum.Find(albumId));
                db.SaveChanges();
            }
        }

        public void removeMemPhotosById(int photoId, int memId, string type)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // First throws when the photo doesn't exist or isn't memId's, so another member's
                // photo is never removed.
                db.MemberPhoto.Remove(db.MemberPhoto.First(p => p.Photo_ID == photoId && p.Mem_ID == memId));
                db.SaveChanges();
            }
        }

        public void add_member_photos(string fileName, int memId, int albumId, int type)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The photo's date is the server's local time now, and getMemAlbum uses it to
                // choose an album's newest photo.
                db.MemberPhoto.Add(new MemberPhotoModel { Photo_Name = fileName, Mem_ID = memId, Album_ID = albumId, Photo_Type = type, Photo_Date = DateTime.Now });
                db.SaveChanges();
            }
        }
    }
}
