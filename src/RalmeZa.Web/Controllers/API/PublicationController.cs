/*
 * Serves the publication REST endpoints for listing, fetching, editing, uploading images,
 * searching and deleting posts. Each controller instance creates a RalmeZaContext and an
 * ApplicationDbContext, and builds a DB factory, a unit of work and the publication, comment and
 * image services on top of the first one. The signed-in user is loaded once in the constructor;
 * edits and deletes compare it with the post's author id. Several actions serialize their payload
 * to a JSON string with JavaScriptSerializer before passing it to Ok or Json, so clients receive a
 * JSON-encoded string. Search combines the service's query with per-post lookups of likes, tags,
 * author and comment count.
 */
namespace RalmeZa.Web.Controllers.API
{
    #region Imports

    using RalmeZa.Data;
    using RalmeZa.Data.Infrastructure;
    using RalmeZa.Domain.Entities;
    using RalmeZa.Service;
    using RalmeZa.Web.Models;
    using RalmeZa.Web.ViewModels;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.Owin;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Http;
    using System.Web.Http.Description;
    using System.Web.Script.Serialization;
    using Newtonsoft.Json.Linq;
    using System.Web.Hosting;
    using System.IO;

    #endregion

    public class PublicationController : ApiController
    {
        private const string ImageFolder = "/PublicationUploadedImages/profileimages/";
        private const string DefaultProfileImage = "user.png";
        /// <summary>
        /// Allowed upload extensions; the file's extension is lowercased before comparison, so .PNG
        /// and .png both pass.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };
        private readonly ApplicationUser _user;
        private readonly IDBFactory _dbf;
        private readonly IUnitOfWork _uow;
        private readonly IServicePublication _service;
        private readonly IServiceCommentaire _serviceComment;
        private readonly IService<PubImage> _servicePubImage;
        private readonly RalmeZaContext _context;
        private readonly ApplicationDbContext _applicationDbContext;
        private System.Data.Common.DbConnection connection;

        public PublicationController()
        {
            // Loads the signed-in user from the OWIN ApplicationUserManager by the identity's
            // integer id; every action reuses it for ownership checks and search.
            _user = HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(HttpContext.Current.User.Identity.GetUserId<int>());
            _context = new RalmeZaContext();
            _applicationDbContext = new ApplicationDbContext();
            // The factory, the unit of work and all three services are built on this one context.
            _dbf = new DBFactory(_context);
            _uow = new UnitOfWork(_dbf);
            _service = new ServicePublication(_uow);
            _serviceComment = new ServiceCommentaire(_uow);
            _servicePubImage = new Service<PubImage>(_uow);
            // The context's underlying ADO.NET connection, handed to the service's Search call.
            connection = _context.Database.Connection;
        }

        public Profil_Parent GetCurrentUser()
        {
            // Fetches the profile whose Id is 1, or null if there is none.
            return _context.Profils.SingleOrDefault(p => p.Id == 1);
        }

        #region API

        [Route("api/Publication")]
        public IHttpActionResult GetPublications(string query = null)
        {
            // The list is serialized here to a JSON string, so Ok wraps it as a string value and
            // the client has to parse it a second time.
            var publications = _service.GetPublicationsOrderByDate();
            var js = new JavaScriptSerializer();
            var json = js.Serialize(publications);
            return Ok(json);
        }


        [ResponseType(typeof(Publication))]
        public IHttpActionResult GetPublication(int id)
        {
            // Find looks at entities already tracked by the context before it queries the
            // database.
            var post = _context.Publications.Find(id);
            if (post == null)
            {
                return NotFound();
            }
            return Ok(post);
        }

        // PUT: api/Publication/5
        [ResponseType(typeof(void))]
        [HttpPut]
        public IHttpActionResult PutPublication(int id, [FromBody]string post)
        {
            // The body is a bare JSON string that replaces Contenu; ownership is checked against
            // the signed-in user before anything is changed.
            Publication publication = _service.GetById(id);
            if (publication.AuthorId != _user?.Id)
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
            publication.Contenu = post;
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != publication.Id)
            {
                return BadRequest();
            }

            // Marks the whole entity as modified on the controller's context, so every column is
            // treated as changed before the service's Update and Commit run.
            _context.Entry(publication).State = EntityState.Modified;

            try
            {
                _service.Update(publication);
                _service.Commit();
                const string content = "Edited Successfully";
                var js = new JavaScriptSerializer();
                var json = js.Serialize(content);
                return Ok(json);
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists becomes 404; any other
                // concurrency failure is rethrown.
                if (!PublicationExists(id))
                {
                    return NotFound();
                }
                throw;
            }
        }

        // POST: api/Publication
        [ResponseType(typeof(Publication))]
        [Route("api/Publication")]
        [HttpPost]
        public IHttpActionResult PostPublication()
        {
            Publication publication = new Publication();
            publication.AuthorId = _user.Id;
            publication.DateAdded = DateTime.UtcNow;
            ModelState.Remove("post.Author");
            ModelState.Remove("post.DatePosted");
            if (ModelState.IsValid)
            {
                List<string> savedFilePath = new List<string>();

                // Only multipart bodies are accepted; anything else is rejected with 415
                // Unsupported Media Type.
                if (!Request.Content.IsMimeMultipartContent())
                {
                    throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);

                }
                string rootPath = System.Web.HttpContext.Current.Server.MapPath("~/Content/PublicationUploadedImages");
                // The provider first writes each part under a temporary name in this same folder;
                // the loop below renames the kept files.
                var provider = new MultipartFileStreamProvider(rootPath);
                var task = Request.Content.ReadAsMultipartAsync(provider).
                    ContinueWith<HttpResponseMessage>(t =>
                    {
                        // A failed or canceled read returns 500 carrying the read's exception
                        // instead of the file list.
                        if (t.IsCanceled || t.IsFaulted)
                        {
                            return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, t.Exception);
                        }

                        foreach (MultipartFileData item in provider.FileData)
                        {
                            try
                            {
                                string name = item.Headers.ContentDisposition.FileName.Replace("\"", "");
                                // only images are kept in the served folder
                                if (!ImageExtensions.Contains(Path.GetExtension(name).ToLowerInvariant()))
                                {
                                    File.Delete(item.LocalFileName);
                                    continue;
                                }
                                // A new GUID plus the original extension, so photo.JPG becomes
                                // <guid>.JPG: client file names never collide, and the extension
                                // keeps its case because only the comparison lowercases it.
                                string fileName = Guid.NewGuid() + Path.GetExtension(name);

                                //Move the file form the temporary folder to the upload folder(we created)
                                File.Move(item.LocalFileName, Path.Combine(rootPath, fileName));

                                // Construct the import uploaded file url
                                Uri uri = new Uri(Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.PathAndQuery, String.Empty));
                                string fileRelativePath = "~/Content/PublicationUploadedImages/" + fileName;
                                // Joins the request's scheme and host with the app-rooted virtual
                                // path; for an app at the site root the path part is
                                // /Content/PublicationUploadedImages/<guid>.png.
                                Uri fileFullPath = new Uri(uri, VirtualPathUtility.ToAbsolute(fileRelativePath));
                                savedFilePath.Add(fileFullPath.ToString());

                            }
                            catch (Exception ex)
                            {
                                // A file whose move or URL construction throws is left out of the
                                // returned list, and the loop goes on with the next part.
                                string message = ex.Message;
                            }
                        }
                        // 201 Created with the absolute URLs of the kept images; deleted non-image
                        // parts are not listed.
                        return Request.CreateResponse(HttpStatusCode.Created, savedFilePath);
                    });
                // Blocks until the continuation finishes and returns its response message as is.
                return ResponseMessage(task.Result);
            }
            return Ok("Damn");
        }

        [ResponseType(typeof(Publication))]
        [Route("api/Publication/Search")]
        [HttpPost]
        public IHttpActionResult SearchPost([FromBody] JObject post)
        {
            // Reads the search criteria directly from the JSON body; a missing string property
            // gives null.
            var tagNames = (string)post.Property("TagsSearch");
            var authorUserName = (string)post.Property("Author");
            var commentedByUserName = (string)post.Property("CommentedBy");
            var datePosted = (string)post.Property("DateSearch");
            var words = (string)post.Property("Words");
            var likedByCurrentUser = (bool)post.Property("LikedByMeSearch");
            var popular = (bool)post.Property("PopularSearch");

            ModelState.Remove("post.Author");
            ModelState.Remove("post.TagsSearch");
            ModelState.Remove("post.CommentedBy");
            ModelState.Remove("post.DateSearch");
            ModelState.Remove("post.Words");
            ModelState.Remove("post.LikedByMeSearch");
            ModelState.Remove("post.PopularSearch");
            if (ModelState.IsValid)
            {

                // Anonymous criteria object passed to the service; TagsSearch is a ';'-separated
                // list, so art;city becomes the two tags art and city.
                var search = new
                {
                    words,
                    datePosted,
                    popular,
                    likedByCurrentUser,
                    commentedByUserName,
                    authorUserName,
                    tagNames = tagNames.Split(';')
                };
                // The query runs over the context's raw connection and also receives the current
                // user's id.
                var publications = _service.Search(search, connection, _user.Id);
                var js = new JavaScriptSerializer();
                // Null and empty results both produce the Nothing Found message instead of an
                // empty list.
                if (publications == null || publications.Any() == false)
                {
                    return Json(js.Serialize("Nothing Found"));
                }
                // Removing the path and query leaves scheme, host and port; Uri renders this with
                // a trailing slash, which is why the avatar path below is appended without a
                // leading slash.
                Uri absolutePath = new Uri(Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.PathAndQuery, String.Empty));
                IList<dynamic> posts = new List<dynamic>();
                foreach (var publication in publications)
                {
                    // Each post triggers separate queries for its like count, the liked-by-me
                    // check, its tags, its author and its comment count.
                    var likesCount = _applicationDbContext.AppreciationModels.
                        Count(a => a.PublicationId == publication.Id);
                    var isLikedByCurrentUser = _applicationDbContext.AppreciationModels.
                        Any(a => a.UserId == _user.Id && a.PublicationId == publication.Id);

                    var tags = _service.GetTags(publication.Id).ToList();
                    IList<string> tagsNames = new List<string>();
                    foreach (var tag in tags)
                    {
                        tagsNames.Add(tag.Name);
                    }
                    // SqlQuery sends the {0} placeholder as a SQL parameter; if no author row
                    // exists, Author is null and AuthorName is empty.
                    var author = _applicationDbContext.Database.SqlQuery<ApplicationUser>("Select * From AspNetUsers Where Id = {0}",
                        publication.AuthorId).FirstOrDefault();
                    var userName = author != null ? author.UserName : "";
                    var postViewModel = new PublicationViewModel
                    {

                        Content = publication.Contenu,
                        Author = author,
                        AuthorName = userName,
                        AuthorAvatar = absolutePath + ("Content/ProfileImages/userimage.png"),
                        DatePosted = publication.DateAdded,
                        PostId = publication.Id,
                        CommentsCount = _serviceComment.GetNumberOfCommentsOfPost(publication.Id),
                        Image = publication.Image,
                        AbsolutePathUri = absolutePath,
                        TagsNames = String.Join(",", tagsNames),
                        CurrentUser = _user,
                        IsLikedByCurrentUser = isLikedByCurrentUser,
                        LikesCount = likesCount
                    };
                    posts.Add(postViewModel);
                }
                var allPosts = new List<object>();
                foreach (var postItem in posts)
                {
                    var serializedPost = js.Serialize(postItem);
                    allPosts.Add(serializedPost);
                }
                // Each view model becomes its own JSON text and the texts are joined with '#', so
                // two posts give {...}#{...}. That string is serialized again and Json encodes it
                // once more, so the client decodes twice, splits on '#' and then parses each part.
                var concatenatedPosts = String.Join("#", allPosts);
                var json = js.Serialize(concatenatedPosts);
                return Json(json);
            }
            // Reached only when model validation fails after the removals above.
            return Json("Bad Request");
        }
        
        [ResponseType(typeof(Publication))]
        [HttpDelete]
        public IHttpActionResult DeletePublication(int id)
        {
            var post = _service.GetById(id);
            if (post == null)
            {
                return NotFound();
            }
            if (post.AuthorId != _user?.Id)
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
            // Image holds ';'-separated app-relative paths; each one is mapped under the site root
            // and deleted only if the file still exists.
            if (post.Image != null)
            {
                var images = post.Image.Split(';');
                foreach (var img in images)
                {
                   
                    var fileName = HttpContext.Current.Server.MapPath("~/" + img);

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }
            // Per-author, per-post folder, for example ~/Content/PublicationUploadedImages/7/42
            // for author 7 and post 42; it is removed only when it is already empty.
            string dir = HostingEnvironment.MapPath("~/Content/PublicationUploadedImages/" + post.AuthorId + "/" + post.Id);
            if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
            {
                Directory.Delete(dir,true);
            }
            // The files are cleaned up before the row is deleted and committed.
            _service.Delete(post);
            _service.Commit();
            var js = new JavaScriptSerializer();
            const string message = "Deleted";
            var jsonMessage = js.Serialize(message);
            return Ok(jsonMessage);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the context created in the constructor when the framework disposes the
                // controller.
                _context.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool PublicationExists(int id)
        {
            // True when at least one row has this key; used after a concurrency failure to tell a
            // deleted post from a conflicting edit.
            return _context.Publications.Count(e => e.Id == id) > 0;
        }
    }
}
