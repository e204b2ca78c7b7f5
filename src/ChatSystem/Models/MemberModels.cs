/*
 * Defines member extras: education entries, a catalogue of security questions with each member's
 * answers, photo albums with their photos, and the service-provider record a member can register.
 * Rows refer to members and to each other by int ids only.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class UserEducationModel
    {
        [Key]
        public int Edu_id { get; set; }
        public int Mem_ID { get; set; }
        public string Edu_School { get; set; }
        public string Edu_College { get; set; }
        public string Edu_Degree { get; set; }
    }

    public class SecurityQuestionModel
    {
        [Key]
        public int SecQuestion_ID { get; set; }
        public string SecQuestion { get; set; }
    }

    public class UserSecurityAnsModel
    {
        [Key]
        public int UserSec_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Each answer row pairs one member with one question from SecurityQuestionModel through
        /// SecQuestion_ID.
        /// </summary>
        public int SecQuestion_ID { get; set; }
        public string SecAnswer { get; set; }
    }

    public class MemberAlbumModel
    {
        [Key]
        public int Album_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Album_Name { get; set; }
        /// <summary>
        /// Not nullable, so an album without a cover holds 0 unless it is set.
        /// </summary>
        public int Cover_Photo_ID { get; set; }
        public DateTime Album_Date { get; set; }
    }

    /// <summary>Photo_Type: 0 uploaded, 1 taken with the camera.</summary>
    public class MemberPhotoModel
    {
        [Key]
        public int Photo_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Ties the photo to an album, while the album names its cover through Cover_Photo_ID.
        /// </summary>
        public int Album_ID { get; set; }
        public string Photo_Name { get; set; }
        public int Photo_Type { get; set; }
        public DateTime Photo_Date { get; set; }
    }

    public class ServiceProviderModel
    {
        [Key]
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
        /// <summary>
        /// addServiceProvider writes this only when it is given a non-empty password, and
        /// getServiceProviderByMemId leaves it out of the view model.
        /// </summary>
        public string ServiceProvider_Password { get; set; }
    }
}
