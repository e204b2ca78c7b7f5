/*
 * Reads and writes a member's service-provider record, opening a fresh context on each call so no
 * tracked entity outlives the method. Reads project into ServiceProviderViewModel and leave the
 * password out. addServiceProvider creates or updates through a single path and answers the saved
 * id.
 */
using DBConnection;
using Models;
using System.Linq;
using ViewModels;

namespace ActPal.Repository.Member
{
    public class ServiceProviderRepository
    {
        /// <summary>The service provider of a member, or (type "SP") the one with this id.</summary>
        public ServiceProviderViewModel getServiceProviderByMemId(int id, string type)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // EF translates the type test into the query. Example:
                // getServiceProviderByMemId(7, "SP") matches ServiceProvider_ID 7, and any other
                // type matches Mem_ID 7. No match answers null.
                return db.ServiceProvider.Where(s => type == "SP" ? s.ServiceProvider_ID == id : s.Mem_ID == id).Select(s => new ServiceProviderViewModel
                {
                    ServiceProvider_ID = s.ServiceProvider_ID,
                    Mem_ID = s.Mem_ID,
                    ServiceProvider_Name = s.ServiceProvider_Name,
                    ServiceProvider_Address = s.ServiceProvider_Address,
                    Mem_CountryID = s.Mem_CountryID,
                    Mem_StateID = s.Mem_StateID,
                    Mem_CityID = s.Mem_CityID,
                    ServiceProvider_Zip = s.ServiceProvider_Zip,
                    ServiceProvider_Tel = s.ServiceProvider_Tel,
                    ServiceProvider_Fax = s.ServiceProvider_Fax,
                    Mem_IndustryId = s.Mem_IndustryId,
                    BusTypeId = s.BusTypeId,
                    CommunityId = s.CommunityId,
                    ServiceProvider_Email = s.ServiceProvider_Email,
                    ServiceProvider_UserName = s.ServiceProvider_UserName
                }).FirstOrDefault();
            }
        }

        /// <summary>Creates (id 0) or updates the member's service provider; answers its id, 0 if not the member's.</summary>
        public int addServiceProvider(int memId, int id, string name, string address, int countryId, int stateId, int cityId, string zip, string tel, string fax,
            int industryId, int busTypeId, int communityId, string email, string userName, string password)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // An update needs a row that carries both the id and the caller's memId, so
                // another member's record comes back null.
                ServiceProviderModel s = id == 0 ? new ServiceProviderModel { Mem_ID = memId }
                    : db.ServiceProvider.FirstOrDefault(p => p.ServiceProvider_ID == id && p.Mem_ID == memId);
                if (s == null)
                {
                    // Example: provider 9 owned by member 4, asked for with memId 5, answers 0 and
                    // saves nothing.
                    return 0;
                }
                s.ServiceProvider_Name = name;
                s.ServiceProvider_Address = address;
                s.Mem_CountryID = countryId;
                s.Mem_StateID = stateId;
                s.Mem_CityID = cityId;
                s.ServiceProvider_Zip = zip;
                s.ServiceProvider_Tel = tel;
                s.ServiceProvider_Fax = fax;
                s.Mem_IndustryId = industryId;
                s.BusTypeId = busTypeId;
                s.CommunityId = communityId;
                s.ServiceProvider_Email = email;
                s.ServiceProvider_UserName = userName;
                // A null or empty password keeps the stored one on update, and on create it leaves
                // the password null.
                if (!string.IsNullOrEmpty(password))
                {
                    s.ServiceProvider_Password = password;
                }
                // A new entity is attached as Added and a loaded one is marked Modified, so EF
                // writes every column on update.
                db.Entry(s).State = id == 0 ? System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // After SaveChanges EF fills in the store-generated key of an added row, so a
                // create answers the new id.
                return s.ServiceProvider_ID;
            }
        }
    }
}
