using RalmeZa.Data;
using RalmeZa.Data.Infrastructure;
using RalmeZa.Domain.Entities;
using RalmeZa.Web.Models;
using RalmeZa.Service;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Http;
using System.Data.SqlClient;

namespace RalmeZa.Web.Controllers.API
{
    public class ChatController : ApiController
    {
        //Service pour initialiser la BD
        private IDBFactory _dbf;

        private IUnitOfWork _uow;

        private RalmeZaContext _context;

        private ApplicationDbContext _applicationDbContext;

        private IService<ChatThread> _serviceChatThread;

        private IService<Message> _serviceMessage;
        //Service pour initialiser la BD

        private SqlConnection sqlConnection;

        private int _userId;

        public ChatController()
        {
            // The signed-in user's id is read once per controller; every ownership and membership
            // check below compares against this value.
            _userId = HttpContext.Current.User.Identity.GetUserId<int>();

            _applicationDbContext = new ApplicationDbContext();

            _context = new RalmeZaContext();

            _dbf = new DBFactory(_context);

            _uow = new UnitOfWork(_dbf);

            _serviceChatThread = new Service<ChatThread>(_uow);

            _serviceMessage = new Service<Message>(_uow);

            sqlConnection = new SqlConnection();

            sqlConnection.ConnectionString = "Data Source=(localdb)\\MSSQLLocalDB;Initial Catalog=RalmeZaDB;Integrated Security=True";
        }

        //Obtenir le thread par son id ! (Json-Part)
        [Route("api/Chat/Thread/Id/{idThread}")]
        [HttpGet]
        public IHttpActionResult Get(int idThread)
        {
            ChatThread thread = _serviceChatThread.GetById(idThread);
            return Ok(thread);
        }
        //Obtenir le thread par son id !


        //Obtenir un thread existant entre deux utilisateurs
        [Route("api/Chat/{idUser1}/{idUser2}")]
        [HttpGet]
        public IHttpActionResult Get(int idUser1, int idUser2)
        {
            // Matches the pair in either order, so a thread between A and B is found from both
            // sides. With no thread, Ok carries a null body.
            ChatThread threadFound = _serviceChatThread.GetAll().FirstOrDefault(c => (c.User1Id == idUser1 && c.User2Id == idUser2) || (c.User1Id == idUser2 && c.User2Id == idUser1));
            return Ok(threadFound);

        }
        //Obtenir un thread existant entre deux utilisateurs


        //Obtenir tous les threads d'un seul utilisateur ! (Json-Part)
        [Route("api/Chat/Threads/{idUser}")]
        [HttpGet]
        public IHttpActionResult GetAllThreadsOfConnectedUser(int idUser)
        {
            // Users may only list their own threads; any other id gets 403.
            if (idUser != _userId)
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }

            var threadsFound = _serviceChatThread.GetAll().Where(t => (t.User1Id == idUser || t.User2Id == idUser));
            return Ok(threadsFound);
        }
        //Obtenir tous les threads d'un seul utilisateur !


        public void Put(int id, [FromBody]string value)
        {
        }


        // ========================================== SUP UN MESSAGE ==========================================
        [Route("api/Chat/Delete/Message/{idMessage}")]
        [HttpDelete]
        public IHttpActionResult Delete(int idMessage)
        {
            Message message = _serviceMessage.GetById(idMessage);
            // A missing message and another author's message both answer "False" with status 200,
            // so clients must read the body text.
            if (message == null || message.AuthorId != _userId)
            {
                return Ok("False");
            }
            else
            {
                _serviceMessage.Delete(message);
                _serviceMessage.Commit();
                return Ok("True");
            }
        }




        // ========================================== AJOUT THREAD (json-part) ==========================================
        [Route("api/Chat/Thread")]
        [HttpPost]
        public IHttpActionResult PostNewThread([FromBody] JObject thread)
        {
            ChatThread newThread = new ChatThread();

            // The cast throws if the property is missing, null or not numeric, so a malformed body
            // fails here before ModelState is checked.
            newThread.User1Id = (int)thread.Property("idUser1");
            newThread.User2Id = (int)thread.Property("idUser2");
            newThread.DateCreated = DateTime.Now;

            if (ModelState.IsValid)
            {
                _serviceChatThread.Add(newThread);
                _serviceChatThread.Commit();
                return Ok(newThread.Id);
            }
            else
            {
                return BadRequest();
            }
        }


        // ========================================== Message Pour UserClient (json-part) ==========================================
        [Route("api/Chat/Thread/Messages/{threadId}")]
        [HttpGet]
        public IHttpActionResult GetMessagesOfThreadById(int threadId)
        {
            if (!IsInThread(threadId))
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
            var messages = _serviceMessage.GetAll().Where(m => m.ThreadId == threadId);
            foreach (Message m in messages)
            {
                if (m.InputStream != null)
                {
                    // Stored bytes go out as Base64 text so the JSON client gets the file in a
                    // string field.
                    m.ISString = Convert.ToBase64String(m.InputStream);
                }
            }
            return Ok(messages);
        }


        [Route("api/Chat/Message/{messageId}")]
        [HttpGet]
        public IHttpActionResult GetMessageById(int messageId)
        {
            Message messageFound = _serviceMessage.GetById(messageId);

            // A missing message skips the membership check and returns Ok with a null body; an
            // existing one is only shown to the thread's two users.
            if (messageFound != null && !IsInThread(messageFound.ThreadId))
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
            if (messageFound != null && messageFound.InputStream != null)
            {
                messageFound.ISString = Convert.ToBase64String(messageFound.InputStream);
            }
            return Ok(messageFound);
        }


        // ========================================== AJOUT MESSAGE (json-part) ==========================================
        [Route("api/Chat/Thread/Message")]
        [HttpPost]
        public IHttpActionResult PostNewMessage([FromBody] JObject messageJson)
        {
            Message newMessage = new Message();

            newMessage.Content = (string)messageJson.Property("message");
            newMessage.ThreadId = (int)messageJson.Property("threadId");
            newMessage.AuthorId = (int)messageJson.Property("sender");
            newMessage.isRead = (bool)messageJson.Property("read");
            newMessage.DateSent = DateTime.Now;

            // The file is decoded only when fileExists is true; text that is not valid Base64
            // makes FromBase64String throw.
            if ((bool)messageJson.Property("fileExists")){

                string fileString = (string)messageJson.Property("file");
                newMessage.InputStream = Convert.FromBase64String(fileString);
            }

            if (ModelState.IsValid)
            {
                _serviceMessage.Add(newMessage);
                // This service shares _uow with _serviceMessage, so this commit is the one meant
                // to save the message added just above.
                _serviceChatThread.Commit();
                return Ok(newMessage.Id);
            }
            else
            {
                return BadRequest();
            }
        }


        [Route("api/Chat/Update/Message")]
        [HttpPut]
        public IHttpActionResult PutMessage([FromBody] JObject messageJson)
        {
            int threadId = (int)messageJson.Property("threadId");

            // Only the first unread message found in the thread is changed per call, in whatever
            // order the store returns. "False" means none were unread.
            Message messageFound = _serviceMessage.GetAll().FirstOrDefault(m => m.ThreadId == threadId && m.isRead == false);
            if (messageFound != null)
            {
                messageFound.isRead = (bool)messageJson.Property("read");
                _serviceMessage.Update(messageFound);
                _serviceMessage.Commit();
                return Ok("True");
            }
            else
            {
                return Ok("False");
            }
        }

        [Route("api/Update/File/Message")]
        [HttpPut]
        public IHttpActionResult PutFile([FromBody] JObject messageJson)
        {
            int idMessage = (int)messageJson.Property("id");

            string fileString = (string)messageJson.Property("fileString");
            String extension = (string)messageJson.Property("ext");

            Message messageFound = _serviceMessage.GetById(idMessage);
            // Only the message's author may replace its file and extension; everyone else gets
            // "False".
            if (messageFound != null && messageFound.AuthorId == _userId)
            {
                messageFound.InputStream = Convert.FromBase64String(fileString);

                messageFound.Extension = extension;
                _serviceMessage.Update(messageFound);
                _serviceMessage.Commit();
                return Ok("True");
            }
            else
            {
                return Ok("False");
            }
        }

        // the signed-in user is one of the thread's two users
        private bool IsInThread(int threadId)
        {
            ChatThread thread = _serviceChatThread.GetById(threadId);
            return thread != null && (thread.User1Id == _userId || thread.User2Id == _userId);
        }
    }
}
