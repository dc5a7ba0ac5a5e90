/*
 * Answers a POST with JSON 1 while the session holds a user code; otherwise it abandons the
 * session, signs out of forms authentication, blanks the session cookie and returns -1.
 */
using System.Web;
using System.Web.Mvc;

namespace NormeRia.Controllers
{
    public class ValidaSesionController : Controller
    {
        [HttpPost]
        public ActionResult esActiva()
        {

            if (Session["ss_UsuarioCodigo"] == null)
            {
                Session.Abandon();
                Session.Clear();
                System.Web.Security.FormsAuthentication.SignOut();

                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));

                return Json(-1);
            }

            return Json(1);
        }
    }
}
