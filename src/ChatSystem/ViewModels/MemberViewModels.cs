/*
 * Data carriers for a member's profile, contact numbers, password change, friend requests, photos
 * and service provider details; the DataAnnotations attributes on some fields drive model
 * validation and binding wherever these objects are bound.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels
{
    public class UserBasicInfoViewModel
    {
        public int Mem_ID { get; set; }
        /// <summary>
        /// Required fails validation for a null, empty or whitespace-only name; the last name has
        /// no such rule.
        /// </summary>
        [Required]
        public string Mem_Name { get; set; }
        public string Mem_LName { get; set; }
        public string Mem_Gender { get; set; }
        /// <summary>
        /// Nullable, so a member may have no birth date.
        /// </summary>
        public DateTime? Mem_DOB { get; set; }
        public string Email { get; set; }
        public string Mem_photo { get; set; }
    }

    public class UserContactViewModel
    {
        public int Mem_ID { get; set; }
        /// <summary>
        /// ConvertEmptyStringToNull = false keeps an empty form field as an empty string instead of
        /// null during model binding, so a cleared number arrives as "".
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Mem_Tel { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Mem_Fax { get; set; }
    }

    public class ResetPasswordViewModel
    {
        public int Mem_ID { get; set; }
        /// <summary>
        /// Both passwords are required, but nothing here compares them or checks the old one
        /// against the stored password.
        /// </summary>
        [Required]
        public string Old_Password { get; set; }
        [Required]
        public string New_password { get; set; }
    }

    public class FriendRequestViewModel
    {
        public int RequestID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_Pic { get; set; }
    }

    /// <summary>A member's photo or album: photo_path is the file under Content/images/gallery-photo.</summary>
    public class FileDataMemberViewModel
    {
        public int id { get; set; }
        public int mem_id { get; set; }
        public string album_name { get; set; }
        public string photo_path { get; set; }
        /// <summary>
        /// Not nullable: an unset date reads DateTime.MinValue.
        /// </summary>
        public DateTime date { get; set; }
        public int count { get; set; }
    }

    public class ServiceProviderViewModel
    {
        public int ServiceProvider_ID { get; set; }
        public int Mem_ID { get; set; }
        public string ServiceProvider_Name { get; set; }
        public string ServiceProvider_Address { get; set; }
        public int Mem_CountryID { get; set; }
        public int Mem_StateID { get; set; }
        public int Mem_CityID { get; set; }
        public string ServiceProvider_Zip { get; set; }
        public string ServiceProvider_Tel { get; set; }
        public string ServiceProvider_Fax { get; set; }
        public int Mem_IndustryId { get; set; }
        public int BusTypeId { get; set; }
        public int CommunityId { get; set; }
        public string ServiceProvider_Email { get; set; }
        public string ServiceProvider_UserName { get; set; }
    }
}
