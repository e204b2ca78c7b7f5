/*
 * Serves the signed-in member's account pages: a paged list of the member's requests, and partial
 * views that show and save basic, contact, education, password and security-question data. Each
 * action that reads or writes member data takes the member id from the session, not from the
 * request. Reads render a partial view with the current row. Posts validate the bound model, write
 * through a repository or an Entity Framework context, and answer with either a refreshed partial
 * or a JavaScript snippet for the page to run. Validation errors raised while saving are flattened
 * into one message and rethrown.
 */
using DBConnection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Models;
using ChatSystem.Filter;
using System.Data.Entity;
using System.Data.Entity.Validation;
using ViewModels;
using ActPal.Repository.Member;
using ActPal.Repository.Requests;

namespace ChatSystem.Controllers
{
   [SessionExpireFilter]
    public partial class UserController : Controller
    {
        /// <summary>
        /// Each using block below assigns a new context here and disposes it when the block ends,
        /// so nothing read through it outlives that block.
        /// </summary>
        ChatSystemEntites dbcontext = null;

        /// <summary>
        /// Lists the member's requests one page at a time from the page, pageSize and requestKey
        /// query values. A missing value keeps its default of page 1, ten rows and an empty key.
        /// </summary>
        public ActionResult Index()
        {
            // Convert.ToInt32 turns a missing session value into 0 instead of throwing.
            int mem_id = Convert.ToInt32(Session["UserId"]);
            int totalPost = 0;
            int totalpages = 0;
            int pagesize = 10;
            int currentpagenumber = 1;
            string requestkey = "";

            if (Request.QueryString["page"] != null)
            {
                currentpagenumber = Convert.ToInt32(Request.QueryString["page"]);
            }
            if (Request.QueryString["pageSize"] != null)
            {
                pagesize = Convert.ToInt32(Request.QueryString["pageSize"]);
            }
            if (Request.QueryString["requestKey"] != null)
            {
                requestkey = Request.QueryString["requestKey"];
            }
            var requests = new RequestRepository()._getPersonalServicesById(mem_id, currentpagenumber, pagesize, 0, requestkey);

            //Paging
            if (requests.Count() == 0)
            {
                totalPost = 0;
            }
            else
            {
                // The total across all pages is read from the count field of the first row, so an
                // empty result needs the separate zero case above.
                totalPost = requests[0].count;
            }
            // Ceiling division: 25 rows at 10 per page gives 2 full pages plus 1 for the 5 left
            // over, so 3 pages, while 20 rows gives exactly 2.
            totalpages = totalPost / pagesize + ((totalPost % pagesize) > 0 ? 1 : 0);

            //new document count
            ViewBag.newDocumentCount = new RequestRepository().getNewDocumentCount(mem_id);


            ViewBag.totalPost = totalPost;
            ViewBag.totalpages = totalpages;
            ViewBag.CurrentPage = currentpagenumber;
            ViewBag.pageSize = pagesize;
            // Previous and next are plain offsets with no clamping, so page 1 yields a previous
            // page of 0 and the last page yields a next page past totalpages.
            ViewBag.prevPage = currentpagenumber - 1;
            ViewBag.nextPage = currentpagenumber + 1;

            return PartialView(requests);

        }
        public ActionResult Edit()
        {
            return View();
        }
        public ActionResult live_support()
        {

            return View();
        }
        public PartialViewResult _BasicInfo(int userid)
        {
            // The userid argument is overwritten with the session value, so what the caller passes
            // has no effect. A missing session entry makes ToString throw.
            userid = Convert.ToInt32(Session["UserID"].ToString());
            try
            {
                UserProfileModel user = new UserRepository().getBasicInfoById(userid);


                return PartialView("_BasicInfo", user);
            }
            catch (Exception ex)
            {
                // Any failure while loading the profile ends in a null result rather than an error
                // page.
                return null;
            }
        }
        [HttpPost]
        public ActionResult BasicInfo(UserBasicInfoViewModel user)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    using (dbcontext = new ChatSystemEntites())
                    {
                        // The id is forced from the session before saving, so any posted Mem_ID is
                        // ignored.
                        user.Mem_ID = Convert.ToInt32(Session["UserID"].ToString());
                        new UserRepository().EditBasicInfoById(user);

                        // Keeps the display name held in session in step with the edit: first and
                        // last name joined by one space.
                        Session["UserName"] = user.Mem_Name + " " + user.Mem_LName;
                        // Reloads the whole page in the browser instead of returning markup, so
                        // every place that shows the name is redrawn.
                        return JavaScript("window.location.href = window.location.href");

                    }
                }
                // Reached only when validation failed. The stored profile is shown again, so the
                // rejected input is not echoed back.
                using (dbcontext = new ChatSystemEntites())
                {
                    UserProfileModel basic = dbcontext.UserProfile.Find(Convert.ToInt32(Session["UserID"].ToString()));
                    return PartialView("_BasicInfo", basic);
                }

            }

            catch (DbEntityValidationException dbEx)
            {
                // Collects every property error from every failing entity into one sequence of
                // messages.
                var errorMessages = dbEx.EntityValidationErrors
            .SelectMany(x => x.ValidationErrors)
            .Select(x => x.ErrorMessage);

                var fullErrorMessage = string.Join("; ", errorMessages);
                // Rethrows with the same error collection but with the details in the message, for
                // example "... The validation errors are: A; B", so logs show why the save failed.
                throw new DbEntityValidationException(dbEx.Message + " The validation errors are: " + fullErrorMessage, dbEx.EntityValidationErrors);
            }

        }


        public PartialViewResult _ContactInfo(int userid)
        {
            userid = Convert.ToInt32(Session["UserID"].ToString());



            using (dbcontext = new ChatSystemEntites())
            {
                // Projects only the id and the trimmed fax and phone. If no profile row matches,
                // contact is null and the view gets no model.
                UserContactViewModel contact = dbcontext.UserProfile.Where(user => user.Mem_ID == userid)
                        .Select(user => new UserContactViewModel
                        {
                            Mem_ID = user.Mem_ID,
                            Mem_Fax = user.Mem_Fax.Trim(),
                            Mem_Tel = user.Mem_Tel.Trim()

                        }).FirstOrDefault();
                return PartialView("_ContactInfo", contact);
            }
        }


        [HttpPost]
        public ActionResult ContactInfo(UserContactViewModel userc)
        {
            try
            {

                if (ModelState.IsValid)
                {
                    using (dbcontext = new ChatSystemEntites())
                    {
                        userc.Mem_ID = Convert.ToInt32(Session["UserID"].ToString());
                        UserProfileModel uModel = dbcontext.UserProfile.Find(userc.Mem_ID);
                        // SetValues copies each property of the posted model whose name matches a
                        // property of the tracked profile, so properties the view model lacks keep
                        // their stored values.
                        dbcontext.Entry(uModel).CurrentValues.SetValues(userc);
                        dbcontext.SaveChanges();

                        TempData["msg"] = "Update Succesfully";
                        return PartialView("_ContactInfo", uModel);

                    }
                }
                using (dbcontext = new ChatSystemEntites())
                {
                    UserProfileModel profile = dbcontext.UserProfile.Find(Convert.ToInt32(Session["UserID"].ToString()));
                    return PartialView("_ContactInfo", profile);
                }

            }
            catch (DbEntityValidationException dbEx)
            {
                var errorMessages = dbEx.EntityValidationErrors
                    .SelectMany(x => x.ValidationErrors)
                    .Select(x => x.ErrorMessage);

                var fullErrorMessage = string.Join("; ", errorMessages);
                throw new DbEntityValidationException(dbEx.Message + " The validation errors are: " + fullErrorMessage, dbEx.EntityValidationErrors);
            }
        }

        public PartialViewResult _EducationInfo(int userid)
        {
            userid = Convert.ToInt32(Session["UserID"].ToString());
            using (dbcontext = new ChatSystemEntites())
            {
                UserEducationModel useredu = dbcontext.UserEducation.Where(u => u.Mem_ID == userid).FirstOrDefault();
                return PartialView("_EducationInfo", useredu);
            }
        }

        [HttpPost]
        public ActionResult EducationInfo(UserEducationModel useredu)
        {
            try
            {
                if (ModelState.IsValid)
                {

                    using (dbcontext = new ChatSystemEntites())
                    {

                        useredu.Mem_ID = Convert.ToInt32(Session["UserID"].ToString());
                        // Works as an update-or-insert keyed on the member: the first existing
                        // education row is updated, otherwise the posted model is inserted.
                        UserEducationModel u = dbcontext.UserEducation.Where(a => a.Mem_ID == useredu.Mem_ID).FirstOrDefault();
                        if (u != null)
                        {
                            // The stored key is copied onto the posted model first, so SetValues
                            // leaves Edu_id unchanged on the tracked row.
                            useredu.Edu_id = u.Edu_id;
                            dbcontext.Entry(u).CurrentValues.SetValues(useredu);
                            dbcontext.SaveChanges();

                            TempData["msg"] = "Update Succesfully";
                            return PartialView("_EducationInfo", u);
                        }
                        else
                        {
                            // Marking the posted object Added attaches it and schedules an insert
                            // in one step.
                            dbcontext.Entry(useredu).State = System.Data.Entity.EntityState.Added;
                            dbcontext.SaveChanges();

                            TempData["msg"] = "Update Succesfully";
                            return PartialView("_EducationInfo", useredu);
                        }

                    }

                }
                using (dbcontext = new ChatSystemEntites())
                {
                    UserProfileModel profile = dbcontext.UserProfile.Find(Convert.ToInt32(Session["UserID"].ToString()));
                    return PartialView("_EducationInfo", profile);
                }

            }
            catch (DbEntityValidationException dbEx)
            {
                var errorMessages = dbEx.EntityValidationErrors
                    .SelectMany(x => x.ValidationErrors)
                    .Select(x => x.ErrorMessage);

                var fullErrorMessage = string.Join("; ", errorMessages);
                throw new DbEntityValidationException(dbEx.Message + " The validation errors are: " + fullErrorMessage, dbEx.EntityValidationErrors);
            }


        }


        public PartialViewResult _ResetPassword()
        {

            return PartialView("_ResetPassword");
        }

        [HttpPost]
        public ActionResult ResetPasswrod(ResetPasswordViewModel resetpass)
        {

            if (ModelState.IsValid)
            {

                using (dbcontext = new ChatSystemEntites())
                {

                    resetpass.Mem_ID = Convert.ToInt32(Session["UserID"].ToString());
                    // The old password is matched inside the query, so a wrong one returns no row.
                    // The next check repeats the comparison with C# string equality, which is
                    // case-sensitive whatever the database collation.
                    UserProfileModel resetp = dbcontext.UserProfile.Where(e => e.Mem_ID == resetpass.Mem_ID && e.Password == resetpass.Old_Password).FirstOrDefault();
                    if (resetp != null && resetp.Password == resetpass.Old_Password)
                    {

                        // Assigning to the tracked entity is enough, because SaveChanges detects
                        // the change and writes it.
                        resetp.Password = resetpass.New_password;

                        dbcontext.SaveChanges();
                        // Both outcomes call the same page function, failResPass, and are told
                        // apart only by the message text.
                        return JavaScript("failResPass('Update Successfully')");
                    }
                    else
                    {
                        return JavaScript("failResPass('Old Password Do not Match, Please Try Again!')");
                    }
                }

            }
            else
            {
                // Invalid input returns the form with the posted values so the validation messages
                // can show.
                return PartialView("_ResetPassword", resetpass);
            }
        }

        public PartialViewResult _SecurityQue(int userid)
        {
            userid = Convert.ToInt32(Session["UserID"].ToString());
            using (dbcontext = new ChatSystemEntites())
            {
                // The dropdown lists every row of SecurityQue, keyed by SecQuestion_ID and showing
                // the SecQuestion text.
                ViewBag.SecurityQue = new SelectList(dbcontext.SecurityQue.ToList(), "SecQuestion_ID", "SecQuestion");
                UserSecurityAnsModel usersec = dbcontext.UserSecurity.Where(u => u.Mem_ID == userid).FirstOrDefault();
                return PartialView("_SecurityQue", usersec);
            }
        }

        [HttpPost]
        public ActionResult ChangeSecurity(UserSecurityAnsModel usersec)
        {
            if (ModelState.IsValid)
            {
                using (dbcontext = new ChatSystemEntites())
                {

                    usersec.Mem_ID = Convert.ToInt32(Session["UserID"].ToString());
                    // Uses the same update-or-insert pattern as EducationInfo: the member's first
                    // security row is overwritten, otherwise the posted answer is added.
                    UserSecurityAnsModel user = dbcontext.UserSecurity.Where(u => u.Mem_ID == usersec.Mem_ID).FirstOrDefault();
                    if (user != null)
                    {

                        dbcontext.Entry(user).CurrentValues.SetValues(usersec);
                        dbcontext.SaveChanges();

                        TempData["msg"] = "Update Succesfully";
                        // The question list is rebuilt after saving because ViewBag values do not
                        // carry over from the earlier GET, and the view needs the list again to
                        // draw the dropdown.
                        ViewBag.SecurityQue = new SelectList(dbcontext.SecurityQue.ToList(), "SecQuestion_ID", "SecQuestion");
                        return PartialView("_SecurityQue", usersec);

                    }
                    else
                    {
                        dbcontext.Entry(usersec).State = System.Data.Entity.EntityState.Added;
                        dbcontext.SaveChanges();

                        TempData["msg"] = "Update Succesfully";
                        ViewBag.SecurityQue = new SelectList(dbcontext.SecurityQue.ToList(), "SecQuestion_ID", "SecQuestion");
                        return PartialView("_SecurityQue", usersec);
                    }

                }

            }
            else
                return PartialView("_SecurityQue");

        }


    }
}
