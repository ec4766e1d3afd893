using RalmeZa.Data;
using RalmeZa.Data.Infrastructure;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using RalmeZa.Domain.Entities;
using RalmeZa.Web.Models;
using RalmeZa.Service;
using Newtonsoft.Json.Linq;

namespace RalmeZa.Web.Controllers.API
{
    public class ChatNotificationController : ApiController
    {
        //Service pour initialiser la BD
        private IDBFactory _dbf;

        private IUnitOfWork _uow;

        private RalmeZaContext _context;

        private ApplicationDbContext _applicationDbContext;

        private IService<ChatNotification> _serviceChatNotif;
        //Service pour initialiser la BD

        public ChatNotificationController()
        {
            _applicationDbContext = new ApplicationDbContext();

            _context = new RalmeZaContext();

            _dbf = new DBFactory(_context);

            _uow = new UnitOfWork(_dbf);

            _serviceChatNotif = new Service<ChatNotification>(_uow);

        }

        // ==================================== GET ALL NOTIFICATIONS OF USER (json-part) ====================================
        [Route("api/All/Notifications/{idUser}")]
        [HttpGet]
        public IHttpActionResult GetAllNotificationsOfConnectedUser(int idUser)
        {

            // Filters only on the id in the route. A user with no notifications gets an empty
            // list, not an error.
            var notifications = _serviceChatNotif.GetAll().Where(t => (t.UserId == idUser));
            return Ok(notifications);
        }



        // ==================================== GET NOTIF BY ID(json-part) ====================================
        [Route("api/Notification/Id/{idNotif}")]
        [HttpGet]
        public IHttpActionResult GetNotificationById(int idNotif)
        {
            ChatNotification notif = _serviceChatNotif.GetById(idNotif);
            // An unknown id still returns 200, with a null body.
            return Ok(notif);
        }


        // ==================================== CREATE NOTIFICATION (json-part) ====================================

        [Route("api/Notification/Create")]
        [HttpPost]
        public IHttpActionResult Post([FromBody] JObject notification)
        {
            ChatNotification newNotif = new ChatNotification();

            newNotif.UserId = (int)notification.Property("toUserId");
            newNotif.isRead = (bool)notification.Property("read");
            // Enum.Parse is case-sensitive and throws on an unknown name or a missing "type". It
            // also accepts numeric text, even a number no member defines.
            newNotif.Type = (NotificationType)Enum.Parse(typeof(NotificationType), (string)notification.Property("type"));

            // Set on the server in local time, so the client never supplies it.
            newNotif.DateCreated = DateTime.Now;


            if (ModelState.IsValid)
            {
                _serviceChatNotif.Add(newNotif);
                _serviceChatNotif.Commit();
                return Ok(newNotif.Id);
            }
            else
            {
                return BadRequest();
            }
        }
        // ==================================== CREATE NOTIFICATION (json-part) ====================================


        // ==================================== UPDATE NOTIFICATION (json-part) ====================================
        [Route("api/Notification/Update")]
        [HttpPut]
        public IHttpActionResult Put([FromBody] JObject notificationJson)
        {
            int notificationId = (int)notificationJson.Property("id");
            ChatNotification notificationFound = _serviceChatNotif.GetById(notificationId);

            if (notificationFound != null)
            {
                // Only the read flag comes from the request; every other field of the stored
                // notification is kept.
                notificationFound.isRead = (bool)notificationJson.Property("read");
                _serviceChatNotif.Update(notificationFound);
                _serviceChatNotif.Commit();
                return Ok("True");
            }
            else
            {
                return Ok("False");
            }
        }
        // ==================================== UPDATE NOTIFICATION (json-part) ====================================

        // ========================================== SUP UNE NOTIFICATION ==========================================
        [Route("api/Notification/Delete/{idNotification}")]
        [HttpDelete]
        public IHttpActionResult Delete(int idNotification)
        {
            ChatNotification notification = _serviceChatNotif.GetById(idNotification);
            if (notification == null)
            {
                // Not found answers "False" with status 200, and success answers "True", so
                // callers compare the body text.
                return Ok("False");
            }
            else
            {
                _serviceChatNotif.Delete(notification);
                _serviceChatNotif.Commit();
                return Ok("True");
            }
        }


    }
}
