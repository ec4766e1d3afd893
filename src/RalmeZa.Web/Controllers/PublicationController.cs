/*
 * Serves a feed of publications to signed-in users. It renders the feed, pages more posts over
 * ajax as HTML fragments, and returns one post's details. It also creates posts with optional tags
 * and images, searches by filters or by the colours of an uploaded image, and returns the feed
 * sorted several ways. Most JSON paths turn rows into view models through DataCollection, which
 * reads properties by reflection so entity objects and projected rows both work, and PrepareList
 * then serializes them. The constructor loads the current user and builds every publication
 * service on one unit of work over one RalmeZaContext, while users and likes come from a separate
 * ApplicationDbContext. Stored images keep a MIME type sniffed from their bytes, which is mapped
 * back to a file extension through the Windows registry when they are returned.
 */
using RalmeZa.Web.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using RalmeZa.Data;
using RalmeZa.Data.Infrastructure;
using RalmeZa.Domain.Entities;
using RalmeZa.Service;
using System.Drawing;
using System.Drawing.Imaging;
using RalmeZa.Web.Helpers;
using RalmeZa.Web.ViewModels;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using MimeTypes;

namespace RalmeZa.Web.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, and many actions dereference _user.Id, which
    /// the constructor fills from the request identity.
    /// </summary>
    [System.Web.Mvc.Authorize]
    [System.Web.Mvc.RoutePrefix("Publication")]
    public class PublicationController : System.Web.Mvc.Controller
    {
        /// <summary>
        /// Math.Min in GetMimeFromBytes caps this at the data length, so a 100-byte upload passes
        /// 100 bytes and a 10 000-byte upload passes 256.
        /// </summary>
        private static int MimeSampleSize = 256; // the number of bytes of the file that must be exactly to determine its mime type
        /// <summary>
        /// Returned by GetMimeFromBytes when sniffing gives no string or throws.
        /// GetDefaultExtension then maps it like any other type.
        /// </summary>
        private static string DefaultMimeType = "application/octet-stream";
        // GET: Publication

        ApplicationUser _user;
        IDBFactory _dbf;
        /// <summary>
        /// One unit of work is shared by every service the constructor creates.
        /// </summary>
        IUnitOfWork _uow;
        IServicePublication _service;
        IServiceCommentaire _serviceComment;
        IService<PubImage> _servicePubImage;
        IServiceTag _serviceTag;
        IServiceLike _serviceLike;
        /// <summary>
        /// EF context behind _dbf and _uow. Its raw connection is kept in the connection field for
        /// the search and like or comment queries that take a DbConnection.
        /// </summary>
        RalmeZaContext _context;
        /// <summary>
        /// Identity context, separate from _context, used for user lookups, likes
        /// (AppreciationModels) and per-user tag counts (AppreciationTagCountModels).
        /// </summary>
        ApplicationDbContext _applicationDbContext;
        /// <summary>
        /// Connection of _context, not of _applicationDbContext. It is passed to Search, the like
        /// queries and GetPublicationsCommentedByUser.
        /// </summary>
        System.Data.Common.DbConnection connection;
        string imageFolder = "/Images/profileimages/";
        private string defaultAvatar = "user.png";


        /// <summary>
        /// Native urlmon entry point, so MIME sniffing works only on Windows. It writes a newly
        /// allocated Unicode string pointer to ppwzMimeOut, which GetMimeFromBytes frees with
        /// FreeCoTaskMem.
        /// </summary>
        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        private extern static uint FindMimeFromData(
            uint pBC,
            [MarshalAs(UnmanagedType.LPStr)] string pwzUrl,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pBuffer,
            uint cbSize,
            [MarshalAs(UnmanagedType.LPStr)] string pwzMimeProposed,
            uint dwMimeFlags,
            out IntPtr ppwzMimeOut,
            uint dwReserverd
        );


        /// <summary>
        /// MVC creates one controller per request, so each request gets new contexts and services.
        /// The order matters: _context must exist before _dbf, _dbf before _uow, and _uow before
        /// the services built on it.
        /// </summary>
        public PublicationController()
        {
            // Resolves the ApplicationUser through the OWIN user manager, using the integer id
            // claim of the current identity.
            _user = System.Web.HttpContext.Current
                   .GetOwinContext().GetUserManager<ApplicationUserManager>()
                   .FindById(System.Web.HttpContext.Current.User.Identity.GetUserId<int>());

            _context = new RalmeZaContext();
            _applicationDbContext = new ApplicationDbContext();
            _dbf = new DBFactory(_context);
            _uow = new UnitOfWork(_dbf);
            _serviceComment = new ServiceCommentaire(_uow);
            _servicePubImage = new Service<PubImage>(_uow);
            _serviceTag = new ServiceTag(_uow);
            _serviceLike = new ServiceLike(_uow);
            _service = new ServicePublication(_uow);
            // Taken after _context exists, since it is that context's underlying connection.
            connection = _context.Database.Connection;
        }

        // l'action qui répond aux requêtes get de la route "MyFeed"
        public ActionResult MyFeed()
        {
            // The result may be empty, so source starts as an empty list and the view gets an
            // empty model rather than null.
            var publication = _service.GetPublicationsOrderByDate(0, true);
            List<PublicationViewModel> source = new List<PublicationViewModel>();
            if (Enumerable.Any(publication))
            {
                // DataCollection adds author, likes, tags, images and comment counts to every
                // publication.
                source = DataCollection(publication);
            }
            return View(source);
        }

        // Cette route permet de renvoyer plus de publications lorsque l'utilisateur scroll en bas de la page
        // étant en mode appel ajax, on doit remplir les données de chaque publication a la main et pas automatiquement comme le fait Asp.net 
        // avec l'appel du partialview à partir de l'action principal des publications.
        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.Route("LoadMorePublication")]
        public JsonResult LoadMorePublication(int size)
        {
            // Each item is read by reflection, so it must expose PostId, AuthorId, Content, Image
            // and DatePosted. A missing PostId or DatePosted yields null, and the value-type cast
            // then throws.
            var publications = _service.GetPublicationsOrderByDate(size, false);
            if (Enumerable.Any(publications))
            {
                IList<PublicationViewModel> viewModels = new List<PublicationViewModel>();
                foreach (var post in publications)
                {
                    // Unboxing: (int) on a null result throws NullReferenceException, so every row
                    // needs a PostId.
                    var postId = (int)(post?.GetType().GetProperty("PostId")?.GetValue(post, null));
                    // Both like figures come from the identity context: the total likes on the
                    // post and whether _user is among them.
                    var likeCount = _applicationDbContext.AppreciationModels
                     .Count(a => a.PublicationId == postId);
                    bool isLiked = _applicationDbContext.AppreciationModels
                        .Any(a => a.UserId == _user.Id && a.PublicationId == postId);

                    var userId = (int)(post?.GetType().GetProperty("AuthorId")?.GetValue(post, null));
                    // Find returns null when no user has that id, and the next line's UserName
                    // access then throws.
                    var user = _applicationDbContext.Users.Find(userId);
                    var nameUser = user.UserName;

                    viewModels.Add(new PublicationViewModel
                    {

                        Content = (string)(post?.GetType().GetProperty("Content")?.GetValue(post, null)),
                        Image = (string)(post?.GetType().GetProperty("Image")?.GetValue(post, null)),
                        Author = user,
                        PostId = postId,
                        AuthorAvatar = "Content/ProfileImages/userimage.png",
                        AuthorName = nameUser,
                        DatePosted = (DateTime)(post?.GetType().GetProperty("DatePosted")?.GetValue(post, null)),
                        CommentsCount = _serviceComment.GetNumberOfCommentsOfPost(postId),
                        CurrentUser = _user,
                        Tags = _service.GetTags(postId),
                        IsLikedByCurrentUser = isLiked,
                        LikesCount = likeCount
                    }
                    );


                }
                // Total number of publications, sent back as Totalsize next to the rendered HTML.
                var totalLength = _service.GetAll().Count();
                // The partial is rendered on the server, and its HTML string goes back inside the
                // JSON.
                var result = RenderRazorViewToString("_LoadMorePublication", viewModels);
                return Json(new { Result = result, Totalsize = totalLength });
            }
            // With no rows, the empty sequence itself is serialized, and there is no Result or
            // Totalsize property.
            return Json(publications);
        }

        /// <summary>
        /// Renders a partial view into a string. The model is set on ViewData first because the
        /// ViewContext built from this ViewData is what the view reads. The view is found through
        /// the registered view engines and released after rendering. If the partial is not found,
        /// viewResult.View is null and Render throws.
        /// </summary>
        public string RenderRazorViewToString(string viewName, object model)
        {
            // This replaces the controller's ViewData model for the rest of the request.
            ViewData.Model = model;
            using (var sw = new StringWriter())
            {
                var viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                var viewContext = new ViewContext(ControllerContext, viewResult.View, ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(ControllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }

        // Route qui permet de retourner la liste des posts au format Json 
        // pour une deuxieme version future de l'application
        // via des appels cotés Android ou Ios
        [System.Web.Mvc.Route("~/MyFeed/List")]
        [System.Web.Services.WebMethod]
        [System.Web.Mvc.HttpGet]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true,
         ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public JsonResult MyFeedListJsonResult()
        {
            // The list is serialized to a JSON string, and Json serializes that string again, so
            // the client receives a JSON string literal and must parse it a second time.
            var js = new JavaScriptSerializer();
            var serializedResult = js.Serialize(
                 _service.GetPublicationsOrderByDate(0, false));
            // AllowGet is needed because MVC refuses to return JSON to a GET request by default.
            return Json(serializedResult, JsonRequestBehavior.AllowGet);
        }

        // Route qui permet d'envoyer au modal la totalité des infos sur le post selectionné
        // via un appel ajax cotés JavaScript
        [System.Web.Mvc.HttpGet]
        

        public JsonResult Details(int id)
        {
            var post = new List<PublicationViewModel>();

            // GetById is expected to find the post. With no publication for id, pub is null and
            // reading AuthorId throws.
            var pub = _service.GetById(id);

            var userId = pub.AuthorId;
            var user = _applicationDbContext.Users.Find(userId);
            var nameUser = user.UserName;

            var likeCount = _applicationDbContext.AppreciationModels
                .Count(a => a.PublicationId == pub.Id);

            bool isLikedByMe = _applicationDbContext.AppreciationModels
                .Any(a => a.UserId == _user.Id && a.PublicationId == pub.Id);

            // Tag names are joined with a trailing '#': tags "art" and "sea" give "art#sea#".
            IEnumerable<Tag> tags = _service.GetTags(id);
            string tagsString = "";
            foreach (var tg in tags)
            {
                tagsString += tg.Name + "#";
            }
            // Image bytes go to Base64 and their extensions into a parallel list, so position i in
            // Images matches position i in Extensions after both are joined with '#'.
            var imgs = _servicePubImage.GetAll().Where(i => i.PublicationId == id).ToList();
            List<string> file = new List<string>();
            List<string> ext = new List<string>();
            foreach (var im in imgs)
            {
                file.Add(Convert.ToBase64String(im.InputStream));
                // The stored MIME type is mapped to a registry extension. On a typical Windows
                // machine "image/png" gives ".png", and an unknown type gives "".
                ext.Add(GetDefaultExtension(im.Extension));
            }

            string absolutePath;
            var request = this.Request;
            string appPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
            if (appPath != "/")
                appPath = appPath + "/";
            absolutePath = string.Format("{0}://{1}{2}", request.Url.Scheme, request.Url.Authority, appPath);

            var model = new PublicationViewModel
            {
                PostId = pub.Id,
                TagsNames = tagsString,
                Author = user,
                AuthorName = nameUser,
                AuthorAvatar = "Content/ProfileImages/userimage.png",
                Content = pub.Contenu,
                CurrentUser = _user,
                DatePosted = pub.DateAdded,
                Image = pub.Image,
                AbsolutePath = absolutePath,
                LikesCount = likeCount,
                CommentsCount = _serviceComment.GetNumberOfCommentsOfPost(pub.Id),
                IsLikedByCurrentUser = isLikedByMe,
                Images = string.Join("#", file),
                Extensions = string.Join("#", ext),

            };

            // Same double serialization as MyFeedListJsonResult: the model becomes a JSON string,
            // and Json wraps it as a string literal.
            var js = new JavaScriptSerializer();
            var result = js.Serialize(model);

            return Json(result, JsonRequestBehavior.AllowGet);

        }



        // Route qui permet de retourner l'interface du modal servant à la creation des posts
        public ActionResult CreatePub()
        {
            // An empty Publication is the model for the creation form.
            return PartialView("_CreatePublication", new Publication());
        }

        // Action qui permet d'ajouter une publication simple si la contient ne contient pas d'images
        // sinon celle-ci va utilisée l'action UploadFiles pour la création du post avec image(s)
        [System.Web.Services.WebMethod]
        [System.Web.Mvc.HttpPost]
        public JsonResult Create([FromBody]string content)
        {
            try
            {
                var post = new Publication();
                post.AuthorId = _user.Id;
                post.DateAdded = DateTime.UtcNow;
                post.Contenu = content;

                // Removes any state entries under these keys so that errors on them cannot make
                // IsValid false.
                ModelState.Remove("post.Author");
                ModelState.Remove("post.DatePosted");

                if (ModelState.IsValid)
                {
                    _service.Add(post);
                    // Commit comes before the response is built, because post.Id is read
                    // afterwards for PostId and the comment count.
                    _service.Commit();

                    // The AuthorId property carries the whole ApplicationUser object, so the
                    // serialized JSON nests the user's properties under that name.
                    var newPost = new
                    {
                        PubContent = post.Contenu,
                        AuthorId = _user,
                        AuthorName = _user.UserName,
                        DataPosted = post.DateAdded,
                        PostId = post.Id,
                        CommentsCount = _serviceComment.GetNumberOfCommentsOfPost(post.Id)
                    };

                    JavaScriptSerializer json = new JavaScriptSerializer();
                    var res = json.Serialize(newPost);

                    return Json(res);
                }
                else
                    return Json("Invalid Model");
            }
            catch (Exception)
            {
                // Any exception, including a failed commit, comes back as the JSON string "Bad
                // Request" with a normal 200 status.
                return Json("Bad Request");
            }
        }

        // GET: Publication/Edit/5
        public ActionResult Edit(int id)
        {
            return View();
        }

        // POST: Publication/Edit/5
        [System.Web.Mvc.HttpPost]
        public ActionResult Edit(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("MyFeed");
            }
            catch
            {
                return View();
            }
        }

        // GET: Publication/Delete/5
        public ActionResult Delete(int id)
        {
            return View();
        }

        // POST: Publication/Delete/5
        [System.Web.Mvc.HttpPost]
        public ActionResult Delete(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("MyFeed");
            }
            catch
            {
                return View();
            }
        }

        // Route qui permet d'upload une ou plusieurs images dans la base de données
        // afin d'être utilisé dans un post crée avec ou sans tag ou commentaires
        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.Route("Upload")]
        public JsonResult UploadFiles()
        {


            Publication post = new Publication();
            // Tags arrive as one comma-separated field. Empty entries are dropped and nothing is
            // trimmed, so "a,,b," gives ["a","b"], "a, b" keeps " b" with its space, and a missing
            // field gives an empty array.
            var tagsField = Request.Form.Get("Tags");
            var tags = (tagsField ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            post.AuthorId = _user.Id;
            post.DateAdded = DateTime.UtcNow;
            // Null when the form has no Content field. That is then stored as the post's content.
            post.Contenu = Request.Form.Get("Content");

            ModelState.Remove("post.Author");
            ModelState.Remove("post.DatePosted");
            if (ModelState.IsValid)
            {
                // Both collections are created here because tags and images are added to them
                // below.
                post.Tags = new List<Tag>();
                post.Images = new List<PubImage>();
                List<string> file = new List<string>();
                List<string> ext = new List<string>();
                if (tags.Length > 0)
                {
                    foreach (var t in tags)
                    {
                        // Names are matched exactly as sent. A name with no existing Tag gets a
                        // new one, added through the tag service before it is attached to the
                        // post.
                        Tag tag = _serviceTag.GetByName(t);
                        if (tag == null)
                        {
                            tag = new Tag();
                            tag.Name = t;
                            _serviceTag.Add(tag);
                        }
                        post.Tags.Add(tag);
                    }
                }

                // Both branches add and commit the post. The image branch then saves each file
                // against the post's new Id.
                if (Request.Files.Count > 0)
                {

                    //save your publication without images because you will need the Id.
                    _service.Add(post);
                    _service.Commit();

                    //Save your images with the good Id
                    HttpFileCollectionBase files = Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        var pubImage = new PubImage();
                        // Reads exactly ContentLength bytes from the upload. Disposing the reader
                        // also closes the uploaded file's stream.
                        using (BinaryReader reader = new BinaryReader(files[i].InputStream))
                        {
                            pubImage.InputStream = reader.ReadBytes(files[i].ContentLength);
                        }
                        pubImage.PublicationId = post.Id;
                        // The type comes from sniffing the bytes, not from the file name or the
                        // client's content type.
                        pubImage.Extension = GetMimeFromBytes(pubImage.InputStream);
                        _servicePubImage.Add(pubImage);
                        // Each image is committed on its own. If a later image fails, the post and
                        // the images saved before it stay stored.
                        _servicePubImage.Commit();
                        post.Images.Add(pubImage);
                        // Bytes and extensions are collected in step for the response, as in
                        // Details.
                        file.Add(Convert.ToBase64String(pubImage.InputStream));
                        ext.Add(GetDefaultExtension(pubImage.Extension));
                    }
                }
                else
                {
                    //save your publication without images because you will need the Id.
                    _service.Add(post);
                    _service.Commit();
                }

                string absolutePath;
                var request = this.Request;
                string appPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
                if (appPath != "/")
                    appPath = appPath + "/";
                absolutePath = string.Format("{0}://{1}{2}", request.Url.Scheme, request.Url.Authority, appPath);

                // For a post created just now this counts likes already stored for its Id.
                var likeCount = _applicationDbContext.AppreciationModels
               .Count(a => a.PublicationId == post.Id);

                //Verifying if the publication is Liked by the actual user
                bool isLikedByMe = _applicationDbContext.AppreciationModels
                    .Any(a => a.UserId == _user.Id && a.PublicationId == post.Id);

                // CommentsCount is fixed at 0 for the new post. Tags joins each Tag's ToString()
                // with commas.
                var newPost = new
                {
                    PubContent = post.Contenu,
                    Author = _user,
                    AuthorName = _user.UserName,
                    AuthorAvatar = absolutePath + "Content/ProfileImages/userimage.png",
                    DataPosted = post.DateAdded,
                    PostId = post.Id,
                    CommentsCount = 0,
                    Image = post.Image,
                    AbsolutePath = absolutePath,
                    Tags = string.Join(",", post.Tags),
                    CurrentUser = _user,
                    IsLikedByCurrentUser = isLikedByMe,
                    LikesCount = likeCount,
                    Images = string.Join("#", file),
                    Extensions = string.Join("#", ext),

                };
                JavaScriptSerializer json = new JavaScriptSerializer();
                var res = json.Serialize(newPost);

                return Json(res);
            }
            // Reached only when model state has errors. The string is returned with a 200 status.
            return Json("Invalid Form");

        }

        [System.Web.Mvc.Route("ReverseImageSearchView")]
        public ActionResult ImageSearch()
        {
            // Same pattern as CreatePub: a partial view with an empty Publication as its model.
            return PartialView("_ReverseImageSearch", new Publication());
        }

        public ActionResult PostSearch()
        {
            return PartialView("_PostSearchFilter", new Publication());
        }

        // Route qui permet rechercher l'image la plus proche
        // a celle envoyer depuis un formulaire
        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.Route("UploadImageToSearch")]
        public JsonResult UploadImageFileToSearch()
        {
            // Needs at least one uploaded file. Only the first one is used as the query image.
            if (ModelState.IsValid && Request.Files.Count > 0)
            {
                try
                {
                    var image2Search = Request.Files;
                    var file = image2Search[0];
                    // A GUID gives the temporary copy a unique name under ~/Content/temp. The copy
                    // is deleted once the bytes are read.
                    string file2upload = Guid.NewGuid().ToString();
                    file2upload = Path.Combine(Server.MapPath("~/Content/temp/"), Path.GetFileName(file2upload));
                    file.SaveAs(file2upload);

                    DirectoryInfo rootUploadedDirectory = new DirectoryInfo(Server.MapPath(@"~/Content/PublicationUploadedImages/"));
                    DirectoryInfo[] uploadedSubDirectories = rootUploadedDirectory.GetDirectories();
                    IList<FileInfo> uploadedImages = new List<FileInfo>();
                    foreach (DirectoryInfo uploadedDir in uploadedSubDirectories)
                    {
                        DirectoryInfo[] projectSubDirectories = uploadedDir.GetDirectories();
                        foreach (DirectoryInfo projectDir in projectSubDirectories)
                        {
                            Microsoft.Ajax.Utilities.AjaxMinExtensions.CopyItemsTo(projectDir.GetFiles("*").ToList(), uploadedImages);
                        }
                    }
                    var uploadedImagePaths = "";
                    foreach (var im in uploadedImages)
                    {
                        uploadedImagePaths += im.DirectoryName + "\\" + im.Name + ";";
                    }

                    byte[] file2SearchContent = null;
                    // The query image bytes are read from the first upload's stream, ContentLength
                    // bytes in all.
                    using (BinaryReader reader = new BinaryReader(image2Search[0].InputStream))
                    {
                        file2SearchContent = reader.ReadBytes(image2Search[0].ContentLength);
                    }
                    System.IO.File.Delete(file2upload);

                    //converting a byte[] to an Image type
                    Bitmap originalImageToCompare;
                    // If the bytes are not a decodable image, the Bitmap constructor throws. The
                    // catch below returns that message as JSON.
                    using (var ms = new MemoryStream(file2SearchContent))
                    using (var decoded = new Bitmap(ms))
                    {
                        // a copy, since a bitmap read from a stream needs that stream as long as it lives
                        originalImageToCompare = new Bitmap(decoded);
                    }

                    //hardcoded the colors to search
                    List<Color> colorsList = new List<Color>()
                    {
                        Color.Aqua,
                       Color.BlueViolet,
                       Color.Chartreuse

                    };

                    //creating a byte[] structure to put all the byte[] for each image into a Dictionary
                    var allPublicationImages = _servicePubImage
                               .GetAll()
                               .GroupBy(i => i.PublicationId)
                               .ToDictionary(x => x.Key, x => x.ToList());

                    // Regroups stored images into publication id → list of raw byte arrays. A
                    // publication with two images maps to two arrays, and one with none does not
                    // appear.
                    var dictionaryListByteArray = new Dictionary<int, List<byte[]>>();
                    foreach (var publication in allPublicationImages)
                    {
                        var currentPubList = new List<byte[]>();
                        foreach (var pub in publication.Value)
                        {
                            currentPubList.Add(pub.InputStream);
                        }
                        dictionaryListByteArray.Add(publication.Key, currentPubList);
                    }
                    // The same ImageSearchAlgo instance is first run on the query image with the
                    // colour count, then used by ProcessImage, then handed to ImageReverseSearch
                    // for the comparison.
                    ImageSearchAlgo imageSearch = new ImageSearchAlgo();

                    //Lancer algo de calcul
                    imageSearch.RunAlgorithm(originalImageToCompare, colorsList.Count);
                    var originalImageToCompareColors = imageSearch.ProcessImage(originalImageToCompare, colorsList);
                    //Comparer
                    ImageReverseSearch imgReverseSearch = new ImageReverseSearch(imageSearch);
                    // Compares the query's colour result against every publication's stored
                    // images, using the same three colours.
                    var resultSimilarity = imgReverseSearch.SortBySimilarity(originalImageToCompareColors, dictionaryListByteArray, colorsList);
                    // Disposed only after SortBySimilarity, since the comparison uses results
                    // taken from it.
                    originalImageToCompare.Dispose();

                    //Get results list
                    IList<int> pubImagesResult = new List<int>();
                    // Keeps each entry's Key in the order SortBySimilarity returns them.
                    foreach (var image2CompareKey in resultSimilarity)
                    {
                        pubImagesResult.Add(image2CompareKey.Key);
                    }

                    // Keys 4 and 9 become "4#9", which is serialized again, so the client receives
                    // the string literal "\"4#9\"".
                    var result = string.Join("#", pubImagesResult);

                    JavaScriptSerializer json = new JavaScriptSerializer();
                    var res = json.Serialize(result);

                    return Json(res);

                }
                catch (Exception ex)
                {
                    // Errors come back as a 200 JSON string that includes the exception message,
                    // not as an HTTP error.
                    return Json("Error occurred. Error details: " + ex.Message);
                }
            }
            else
            {
                return Json("Invalid Form");
            }

        }


        public JsonResult SearchPost([FromBody]JObject post)
        {
            // Newtonsoft's explicit conversions unwrap a JProperty to its value. A missing string
            // property becomes null, but a missing or non-boolean flag makes the bool casts below
            // throw.
            string tagsNamesSearch = (string)post.Property("TagsSearch");
            string authorUserName = (string)post.Property("Author");
            string commentedBy = (string)post.Property("CommentedBy");
            string dateSearch = (string)post.Property("DateSearch");
            string words = (string)post.Property("Words");
            bool likedByMeSearch = (bool)post.Property("LikedByMeSearch");
            bool popularSearch = (bool)post.Property("PopularSearch");

            //remove key chains to avoid unwanted auto model validation
            ModelState.Remove("post.Author");
            // Same removal as for post.Author, one key per search field.
            ModelState.Remove("post.TagsSearch");
            ModelState.Remove("post.CommentedBy");
            ModelState.Remove("post.DateSearch");
            ModelState.Remove("post.Words");
            ModelState.Remove("post.LikedByMeSearch");
            ModelState.Remove("post.PopularSearch");

            if (ModelState.IsValid)
            {

                // TagsSearch must be non-null because it is split on ';': "art;sea" gives
                // ["art","sea"] and "" gives [""].
                var search = new
                {
                    Words = words,
                    DateSearch = dateSearch,
                    PopularSearch = popularSearch,
                    LikedByMeSearch = likedByMeSearch,
                    CommentedBy = commentedBy,
                    Author = authorUserName,
                    TagsSearch = tagsNamesSearch.Split(';'),
                };
                // The filters, the raw connection and the user id go to the service, which decides
                // how each filter is applied.
                var publications = _service.Search(search, connection, _user.Id);

                string absolutePath;
                var request = this.Request;
                string appPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
                if (appPath != "/")
                    appPath = appPath + "/";
                absolutePath = string.Format("{0}://{1}{2}", request.Url.Scheme, request.Url.Authority, appPath);


                // Each post is serialized on its own, the results are joined with '#', and the
                // joined string is serialized once more. The client parses the outer string,
                // splits on '#' and parses each part.
                IList<object> res = new List<object>();
                foreach (var publication in publications)
                {

                    var likeCount = _applicationDbContext.AppreciationModels
                        .Count(a => a.PublicationId == publication.Id);

                    //Verifying if the publication is Liked by the actual user
                    bool isLikedByMe = _applicationDbContext.AppreciationModels
                        .Any(a => a.UserId == _user.Id && a.PublicationId == publication.Id);

                    // Author looked up per post. If it is missing, the UserName read below throws.
                    ApplicationUser author = _applicationDbContext.Users.Find(publication.AuthorId);
                    var foundPost = new
                    {
                        PubContent = publication.Contenu,
                        Author = author,
                        AuthorName = author.UserName,
                        AuthorAvatar = "Content/ProfileImages/userimage.png",
                        DataPosted = publication.DateAdded,
                        PostId = publication.Id,
                        CommentsCount = 0,
                        Image = publication.Image,
                        AbsolutePath = absolutePath,
                        Tags = string.Join(",", publication.Tags),
                        CurrentUser = _user,
                        IsLikedByCurrentUser = isLikedByMe,
                        LikesCount = likeCount,
                    };
                    res.Add(new JavaScriptSerializer().Serialize(foundPost));
                }

                var result = string.Join("#", res);

                JavaScriptSerializer json = new JavaScriptSerializer();
                var serializedResult = json.Serialize(result);

                return Json(serializedResult);

            }
            else
            {
                return Json("Bad Request");
            }


        }


        //méthodes pour filtrer les posts

        public JsonResult SortByDateAddedNewest()
        {
            // Newest first, then expanded and serialized by PrepareList.
            var res = _service.GetPublicationsOrderByDate(0, false);
            return PrepareList(res);
        }

        public JsonResult SortByDateAddedOldest()
        {
            var res = _service.GetPublicationsOrderByDateOldest(0, false);
            return PrepareList(res);




        }

        /// <summary>
        /// Ranks posts by how many of the user's counted tags they carry. With counts for tags A
        /// and B, a post tagged A and B scores 2 and a post tagged A scores 1, so it comes first.
        /// Posts with none of those tags drop out. A user with no counts gets the plain date order.
        /// </summary>
        public JsonResult SortByUserInterests()
        {
            var publications = _service.GetPublicationsOrderByDate(0, false);

            // Rows sorted by Count, highest first, which also sets the order tags are visited
            // below.
            var tagCounts = _applicationDbContext.AppreciationTagCountModels
                           .Where(a => a.UserId == _user.Id)
                           .OrderByDescending(a => a.Count)
                           .ToList();
            if (tagCounts.Any())
            {
                IDictionary<Tag, IList<Publication>> publicationsByTag = new Dictionary<Tag, IList<Publication>>();
                foreach (var tagCount in tagCounts)
                {
                    Tag t = _serviceTag.GetById(tagCount.TagId);

                    IList<Publication> publicationsWithTag = _service
                            .GetPublicationsThatContainTag(t).ToList();
                    publicationsByTag.Add(t, publicationsWithTag);



                }
                //Sort by number of tags
                IDictionary<Publication, int> tagMatches = new Dictionary<Publication, int>();
                // Counts, for each publication, how many of the collected tag lists contain it.
                foreach (var entry in publicationsByTag)
                {
                    foreach (var publication in entry.Value)
                    {
                        if (!tagMatches.ContainsKey(publication))
                        {
                            tagMatches.Add(publication, 1);
                        }
                        else
                        {
                            tagMatches[publication] += 1;
                        }
                    }
                }
                // OrderByDescending is stable, so equal scores keep the order in which the
                // publications were first met. The query is deferred and runs when PrepareList
                // enumerates it.
                publications = tagMatches
                    .OrderByDescending(entry => entry.Value)
                    .Select(entry => entry.Key);


            }




            return PrepareList(publications);
        }

        public JsonResult SortByMostLiked()
        {
            // Ids come from the like service through the raw connection. Posts are loaded one by
            // one, keeping that id order.
            var mostLikedPostIds = _serviceLike.GetPublicationsMostLiked(connection);
            IList<Publication> posts = new List<Publication>();
            foreach (var id in mostLikedPostIds)
            {
                posts.Add(_service.GetById(id));
            }
            return PrepareList(posts);
        }

        public JsonResult SortByLikedByUser()
        {
            // Posts liked by _user, re-sorted by DateAdded oldest first, whatever order the ids
            // arrived in.
            var likedPostIds = _serviceLike.GetPublicationsLikedByUser(_user.Id, connection);
            IList<Publication> posts = new List<Publication>();
            foreach (var id in likedPostIds)
            {
                posts.Add(_service.GetById(id));
            }
            return PrepareList(posts.OrderBy(p => p.DateAdded));
        }

        public JsonResult SortByMostCommented()
        {
            // Same pattern as SortByMostLiked, with ids ranked by the comment service.
            var mostCommentedPostIds = _serviceComment.GetPublicationsMostCommented();
            IList<Publication> posts = new List<Publication>();
            foreach (var id in mostCommentedPostIds)
            {
                posts.Add(_service.GetById(id));
            }
            return PrepareList(posts);
        }

        public JsonResult SortByCommentedByUser()
        {
            // Posts commented by _user, again ordered oldest first by DateAdded.
            var postIds = _serviceComment.GetPublicationsCommentedByUser(_user.Id, connection);
            IList<Publication> posts = new List<Publication>();
            foreach (var id in postIds)
            {
                posts.Add(_service.GetById(id));
            }
            return PrepareList(posts.OrderBy(p => p.DateAdded));
        }

        // Methode qui permet de preparer une liste de posts pour l'envois vers le view
        // dès l'appel du partialview , les données du post sélectionné sont prets à l'affichage
        // mais les données du suivant sont deja prets et envoyés depuis le controlleur
        // pour eviter deux tours de route lors du clicj utilisateur.
        // La difference dans cette methode par rapport à la suivante 'Details', 
        // est que je rajoute plus de détails au niveau des infos sur les posts
        public JsonResult PrepareList(dynamic data)
        {
            // data is dynamic, so Any is bound at run time, and data must be an enumerable of
            // objects that DataCollection can read.
            if (Enumerable.Any(data))
            {
                IList<PublicationViewModel> source = DataCollection(data);
                JavaScriptSerializer js = new JavaScriptSerializer();
                var srcList = new List<object>();
                foreach (var item in source)
                {
                    // Each view model is serialized to its own JSON string. These are joined with
                    // '#', and the joined string is serialized again.
                    var res = js.Serialize(item);
                    srcList.Add(res);
                }
                var srcListString = string.Join("#", srcList);
                var result = js.Serialize(srcListString);

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            // Empty input returns a plain JSON string, not a list, and without AllowGet.
            return Json("Error of some sort");
        }

        /// <summary>
        /// Turns rows of any shape into view models by reflection. The id is taken from Id or else
        /// PostId, content from Contenu or else Content, and the date from DateAdded or else
        /// DatePosted. So a Publication entity and an object exposing PostId, Content and
        /// DatePosted both work. Each row costs several queries: user, two like queries, tags,
        /// images and comment count.
        /// </summary>
        public IList<PublicationViewModel> DataCollection(dynamic data)
        {
            IList<PublicationViewModel> source = new List<PublicationViewModel>();
            foreach (var item in data)
            {

                var idProperty = item?.GetType().GetProperty("Id");
                // If neither Id nor PostId exists, the null result makes the int cast throw.
                var postId = (int)(idProperty == null
                    ? item?.GetType().GetProperty("PostId")?.GetValue(item, null)
                    : idProperty.GetValue(item, null));
                var userId = item?.GetType().GetProperty("AuthorId")?.GetValue(item, null);
                // userId is an object here, and Find takes it as the key value. A missing author
                // gives null, and UserName then throws.
                ApplicationUser user = _applicationDbContext.Users.Find(userId);
                var nameUser = user.UserName;
                string absolutePath;
                var request = this.Request;
                // Recomputed for every row, with the same result each time.
                string appPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
                if (appPath != "/")
                    appPath = appPath + "/";
                absolutePath = string.Format("{0}://{1}{2}", request.Url.Scheme, request.Url.Authority, appPath);

                var likeCount = _applicationDbContext.AppreciationModels
                    .Count(a => a.PublicationId == postId);

                //Verifying if the publication is Liked by the actual user
                bool isLikedByMe = _applicationDbContext.AppreciationModels
                    .Any(a => a.UserId == _user.Id && a.PublicationId == postId);

                var tagsList = _service.GetTags(postId).ToList();
                var listTagsNames = new List<string>();
                foreach (var tag in tagsList)
                {
                    listTagsNames.Add(tag.Name);
                }

                // Every image of the post is embedded in full as Base64 in the view model.
                var listImg = _servicePubImage.GetAll().Where(i => i.PublicationId == postId).ToList();
                List<string> file = new List<string>();
                List<string> ext = new List<string>();
                foreach (var im in listImg)
                {
                    file.Add(Convert.ToBase64String(im.InputStream));
                    ext.Add(GetDefaultExtension(im.Extension));
                }

                source.Add(new PublicationViewModel
                {

                    Content = item?.GetType().GetProperty("Contenu")?.GetValue(item, null) ?? item?.GetType().GetProperty("Content")?.GetValue(item, null),
                    Image = item?.GetType().GetProperty("Image")?.GetValue(item, null),
                    Author = user,
                    PostId = postId,
                    AuthorAvatar = absolutePath + "Content/ProfileImages/userimage.png",
                    AuthorName = nameUser,
                    DatePosted = item?.GetType().GetProperty("DateAdded")?.GetValue(item, null) ?? item?.GetType().GetProperty("DatePosted")?.GetValue(item, null),
                    CommentsCount = _serviceComment.GetNumberOfCommentsOfPost(postId),
                    TagsNames = string.Join(",", listTagsNames),
                    Images = string.Join("#", file),
                    Extensions = string.Join("#", ext),
                    CurrentUser = _user,
                    IsLikedByCurrentUser = isLikedByMe,
                    LikesCount = likeCount,
                    AbsolutePath= absolutePath,
                    



                }
                );
            }
            return source;

        }

        //method to handle mimes 
        public static string GetMimeFromBytes(byte[] data)
        {
            try
            {
                IntPtr mimetype;
                // No URL or proposed type is given, so detection rests only on the first bytes.
                // Null data throws on Length and lands in the catch, which returns the default.
                FindMimeFromData(0, null, data, (uint)Math.Min(data.Length, MimeSampleSize), null, 0, out mimetype, 0);
                // A zero pointer gives null here, and the null-coalescing return then falls back
                // to DefaultMimeType.
                string mime = Marshal.PtrToStringUni(mimetype);
                Marshal.FreeCoTaskMem(mimetype);
                return mime ?? DefaultMimeType;
            }
            catch
            {
                // Also covers the native call failing to load or run.
                return DefaultMimeType;
            }
        }
        /// <summary>
        /// Reads the Extension value under HKEY_CLASSES_ROOT\MIME\Database\Content
        /// Type\&lt;mimeType&gt;. A missing key or value gives an empty string, so the result
        /// depends on the machine's registry.
        /// </summary>
        public static string GetDefaultExtension(string mimeType)
        {
            var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type\" + mimeType, false);
            var value = key?.GetValue("Extension", null);
            return value == null ? string.Empty : value.ToString();
        }
        /// <summary>
        /// Looks the extension up in the MimeTypes library's MimeTypeMap instead of the Windows
        /// registry.
        /// </summary>
        public static string GetExtension(string contentType)
        {
            return MimeTypeMap.GetExtension(contentType);
        }

    }


}
