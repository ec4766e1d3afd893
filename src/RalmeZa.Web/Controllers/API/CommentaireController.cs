/*
 * Web API controller that lists, creates, edits and deletes comments on a publication. The
 * constructor looks up the signed-in user and builds its own context, unit of work and comment
 * service for each controller instance. Writes go through the service and are saved by Commit.
 * Responses are JSON text built with JavaScriptSerializer and then handed to Ok or Created. Put
 * and Delete act only when the stored author id matches the current user's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Script.Serialization;
using RalmeZa.Data;
using RalmeZa.Domain.Entities;
using RalmeZa.Service;
using RalmeZa.Data.Infrastructure;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Newtonsoft.Json.Linq;
using System.Web.Http.Results;
using RalmeZa.Web.Extensions;
using RalmeZa.Web.Models;
using RalmeZa.Web.ViewModels;

namespace RalmeZa.Web.Controllers.API
{
    public class CommentaireController : ApiController
    {
        /// <summary>
        /// Signed-in user, loaded once in the constructor; Post uses it as author, and Put and
        /// Delete compare comment authors against its Id.
        /// </summary>
        private ApplicationUser _user;
        IDBFactory _dbf;
        IUnitOfWork _uow;
        IServiceCommentaire _service;
        private RalmeZaContext _context;
        /// <summary>
        /// Identity store, kept apart from the domain context and used by Get to resolve each
        /// comment's author.
        /// </summary>
        private ApplicationDbContext _applicationDbContext;
        string imageFolder = "/PublicationUploadedImages/profileimages/";
        string defaultAvatar = "user.png";

        public CommentaireController()
        {
            // The identity's user id is parsed as an int and then used to load the full user
            // record through the OWIN user manager.
            _user = HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(HttpContext.Current.User.Identity.GetUserId<int>());
            _context = new RalmeZaContext();
            _applicationDbContext = new ApplicationDbContext();
            // The factory wraps the context, the unit of work wraps the factory and the service
            // wraps the unit of work, so service changes are saved only on Commit.
            _dbf = new DBFactory(_context);
            _uow = new UnitOfWork(_dbf);
            _service = new ServiceCommentaire(_uow);
        }

        // GET: api/Commentaire
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET: api/Commentaire/5
        public IHttpActionResult Get(int id)
        {
            // The items are dynamic, and their AuthorId, Content, DatePosted and CommentId are
            // read by reflection below, so those property names must match.
            dynamic comments = _service.getCommentsByPostId(id);

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string json = "";
            // Any is called as a static method because extension methods cannot be bound on a
            // dynamic receiver.
            if (Enumerable.Any(comments))
            {
                var listComments = new List<CommentAuthorViewModel>();
                foreach (var item in comments)
                {
                    // With the null-conditional calls, a missing property yields null instead of
                    // throwing.
                    var authorId = item?.GetType().GetProperty("AuthorId")?.GetValue(item, null);

                    // Find looks up the author by primary key, which means one lookup for each
                    // comment.
                    ApplicationUser user = _applicationDbContext.Users.Find(authorId);
                    
                    var userName = user.UserName;

                    listComments.Add(new CommentAuthorViewModel
                    {
                        Content = item?.GetType().GetProperty("Content")?.GetValue(item, null),
                        Author = user,
                        AuthorAvatar = null,
                        AuthorName = userName,
                        DatePosted = item?.GetType().GetProperty("DatePosted")?.GetValue(item, null),
                        AuthorId = authorId,
                        CommentId = item?.GetType().GetProperty("CommentId")?.GetValue(item, null)
                    });
                }
                var obj = new
                {
                    PostId = id,
                    CurrentUser = _user,
                    Comments = listComments,
                    Type = "Comments"
                };
                // Ok then serializes this string again, so the client receives a JSON string that
                // holds the JSON document.
                json = serializer.Serialize(obj);
            }
            else
            {
                // With no comments the response is still 200, carrying a message and the PostId
                // instead of an empty list.
                var noData = new
                {
                    Message = "Hmm something's gotta give.",
                    PostId = id,
                };
                json = serializer.Serialize(noData);
            }

            return Ok(json);
        }

        // POST: api/Commentaire
        [ResponseType(typeof(RalmeZa.Domain.Entities.Commentaire))]
        [Route("api/Commentaire")]
        [HttpPost]
        public IHttpActionResult Post([FromBody]JObject comment)
        {
            var newComment = new RalmeZa.Domain.Entities.Commentaire();
            newComment.AuthorId = _user.Id;
            newComment.DateAdded = DateTime.UtcNow;
            // The casts read each property's value, and the int cast requires PostId to be present
            // and numeric.
            newComment.Contenu = (string)comment.Property("Content");
            newComment.PublicationId = (int)comment.Property("PostId");


            // These keys are removed so that they cannot make ModelState invalid for this request.
            ModelState.Remove("comment.Author");
            ModelState.Remove("comment.DatePosted");
            if (ModelState.IsValid)
            {
                BadWord badWordList = new BadWord();
                // The word list is read from the file on every post.
                BadWord finalBadWordList = badWordList.GetBadWordsFromFile(HttpContext.Current.Server.MapPath("~/Scripts/js/profanewords.json"));

                //censor the content
                WordCensor wordCensor = new WordCensor();
                // Censoring happens before saving, so both the stored text and the returned text
                // are censored.
                newComment.Contenu = 
                    wordCensor.CensorWord(newComment.Contenu ,finalBadWordList);

                _service.Add(newComment);
                // Commit runs before the response is built, and the response reads newComment.Id.
                _service.Commit();

                var obj = new
                {
                    Content = newComment.Contenu,
                    Author = _user,
                    AuthorId = _user.Id,
                    AuthorName = _user.UserName,
                    DatePosted = newComment.DateAdded,
                    PostId = newComment.PublicationId,
                    CommentId = newComment.Id,
                    CurrentUser = _user,
                    BadWord = finalBadWordList.BadWords.First()
            };

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(obj);

                // The Location header is the request URI plus the post id, for example
                // api/Commentaire/7 when PostId is 7.
                return Created(new Uri(Request.RequestUri + "/" + obj.PostId), json);
            }

            return BadRequest();
        }


        [HttpPut]
        public IHttpActionResult Put(int id, [FromBody]string value)
        {
            var comment = _service.GetById(id);

            if (comment == null)
            {
                return NotFound();
            }
            // If the comment's AuthorId differs from the signed-in user's Id, the request gets 403
            // and nothing changes.
            if (comment.AuthorId != _user?.Id)
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }

            // The raw body string replaces the content without going through the censor that Post
            // applies.
            comment.Contenu = value;

            _service.Update(comment);
            _service.Commit();
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            string json = serializer.Serialize("Updated");

            return Ok(json);
        }

        // DELETE: api/Commentaire/5
        [HttpDelete]
        [ResponseType(typeof(void))]
        public IHttpActionResult Delete(int id)
        {
            var comment = _service.GetById(id);
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            if (comment == null)
            {
                return NotFound();
            }
            // This is the same ownership check as in Put, done before anything is deleted.
            if (comment.AuthorId != _user?.Id)
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
            _service.Delete(comment);
            _service.Commit();

            string json = serializer.Serialize("Deleted");
            return Ok(json);
        }
    }
}
