/*
 * Shows a picture from a photo link in its own window. Download runs a background thread that
 * first works out a thumbnail URL and a full-image URL for the chosen service, either from the
 * link's text, from an API reply, or from the page's HTML. It then fetches the thumbnail and after
 * it the full image, one stage at a time, with AsyncWebRequest, showing progress in pbDownload.
 * Each finished stage decodes its bytes into _thumbnail and calls SetFit, so the full image
 * replaces the thumbnail. The worker touches controls only through Invoke. The menu switches
 * between fit and 100% display, saves the shown bitmap or opens the link in a browser, dragging
 * pans the picture, and Resize reapplies the current mode.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Text.RegularExpressions;
using Json;


namespace dive
{
    public partial class FormPicture : Form
    {
        /// <summary>
        /// Display mode kept in _viewmode so that Resize can reapply it; Original is the enum
        /// default, so it holds until SetFit first runs.
        /// </summary>
        public enum PreviewMode
        {
            /// <summary>
            /// Picture at its pixel size, centred, possibly larger than the panel.
            /// </summary>
            Original,
            /// <summary>
            /// Picture scaled to the form with its aspect ratio kept.
            /// </summary>
            Fit
        }

        /// <summary>
        /// Selects how Download derives _thumbUrl and _imageUrl from the link; a service that
        /// yields no thumbnail URL runs only the full-image stage.
        /// </summary>
        public enum PreviewService
        {
            NormalImage,
            TwitPic,
            Movapic,
            Fotolife,
            Twitgoo,
            TweetPhoto,
            Plixi,
            Lockerz,
            YFrog,
            ImgLy,
            Mobypicture,
            PhotoShare,
            pic_im,
            imgur,
            Ow_ly,
            instagram,
            Flickr,
            Twipple,
            Picplz,
            PhotoZou,
            SkydriveImage
        }

        /// <summary>
        /// Worker started by Download; the worker sets it to null as its last step, and
        /// miClose_Click and Closing read it to tell whether a load is still running.
        /// </summary>
        private Thread _threadLoadPicturePage = null;
        /// <summary>
        /// Request of the stage in progress; set to null after each stage completes, so the abort
        /// paths check for null first.
        /// </summary>
        private AsyncWebRequest _asyncDownload = null;
        /// <summary>
        /// Bitmap currently shown and saved; null until the first stage completes, and SetFit,
        /// SetOriginal and save do nothing while it is null.
        /// </summary>
        private Bitmap _thumbnail = null;
        private PreviewMode _viewmode;
        /// <summary>
        /// Buffer the running stage writes into; the progress callback reads its Length as the
        /// bytes received so far.
        /// </summary>
        MemoryStream responseData = null;

        // パン操作に使用するポインタ位置
        private Point _tapPos;
        // パン操作に使用する画像位置
        private Point _imgPos;

        /// <summary>
        /// Set by MouseDown and cleared by MouseUp; MouseMove pans only while it is set.
        /// </summary>
        private bool _drag = false;

        /// <summary>
        /// Link given to Download, opened again by the browser menu item.
        /// </summary>
        private string _url = "";
        /// <summary>
        /// Empty means the thumbnail stage is skipped.
        /// </summary>
        private string _thumbUrl = "";
        /// <summary>
        /// Empty means the full-image stage is skipped; its last path segment is also the default
        /// file name on save.
        /// </summary>
        private string _imageUrl = "";
        /// <summary>
        /// Holds the message of the last caught exception; the code only writes it.
        /// </summary>
        private string _message = "";

        /// <summary>
        /// Parameterless delegate type used to wrap lambdas for Control.Invoke, which takes a
        /// Delegate rather than a lambda.
        /// </summary>
        private delegate void FormInvokeControl();      // コールバック関数宣言

        /// <summary>
        /// Builds the controls, then replaces the designer's Japanese captions with localized text.
        /// </summary>
        public FormPicture()
        {
            InitializeComponent();

            // Language looks each caption up by section and key; the Close item comes from the
            // shared "Word" section.
            miPicture.Text = Language.GetString("Picture", "PICTURE");
            miDispFit.Text = Language.GetString("Picture", "FIT_SCREEN");
            miDisp100P.Text = Language.GetString("Picture", "100Per");
            miOpenBrowser.Text = Language.GetString("Picture", "OPEN_BROWSER");
            miSavePic.Text = Language.GetString("Picture", "SAVE_IMAGE");
            miClose.Text = Language.GetString("Word", "CLOSE");
            // The handle exists once the form is built, as on the device, so the loader thread's
            // Invoke can run before ShowDialog.
            CreateHandle();
        }

        /// <summary>
        /// The picture box starts at the form's size and hidden; a completion callback makes it
        /// visible once a bitmap is decoded.
        /// </summary>
        private void FormPicture_Load(object sender, EventArgs e)
        {
            pbThumbnail.Size = new Size(Width, Height);
            pbThumbnail.Top = 0;
            pbThumbnail.Left = 0;
            pbThumbnail.Visible = false;
        }

        /// <summary>
        /// Abort raises ThreadAbortException in the loader and Join blocks until that thread has
        /// ended, so no worker code runs after the form closes.
        /// </summary>
        private void FormPicture_Closing(object sender, CancelEventArgs e)
        {
            if (_threadLoadPicturePage != null)
            {
                _threadLoadPicturePage.Abort();
                _threadLoadPicturePage.Join();
            }
            // The request in flight is aborted, so its callbacks do not Invoke on the closed form.
            if (_asyncDownload != null)
            {
                _asyncDownload.Abort();
            }
            // Cleared so that nothing later reaches the request or bitmap of the closed form.
            _asyncDownload = null;
            _thumbnail = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Scales the bitmap to the form's width or height, whichever gives the smaller ratio, and
        /// centres it in the panel. With the form and panel at 240x268 and a 640x480 image, rx is
        /// 0.375 and ry is 266/480 ≈ 0.554, so the box becomes 240x180 at (0,44). With a 200x600
        /// image, rx is 1.2 and ry ≈ 0.443, so the box becomes 89x268 at (75,0).
        /// </summary>
        private void SetFit()
        {
            _viewmode = PreviewMode.Fit;
            // The mode is recorded before the Invoke, so it is kept even while no bitmap exists
            // yet and Resize can apply it later.
            this.Invoke(new FormInvokeControl(() =>
            {
                if (_thumbnail != null)
                {
                    int newWidth;  
                    int newHeight;  

                    float rx = (float)Width / (float)_thumbnail.Size.Width;
                    float ry = (float)(Height - 2) / (float)_thumbnail.Size.Height;
                    // A smaller horizontal ratio means width is the limit, so width is fixed and
                    // height follows from the aspect ratio; otherwise height is fixed.
                    if( rx < ry ){
	                    newWidth = Width;
	                    newHeight = (int)(_thumbnail.Height * ((float)newWidth / (float)_thumbnail.Width));
                    } else {
	                    newHeight = Height;
	                    newWidth = (int)(_thumbnail.Width * ((float)newHeight / (float)_thumbnail.Height));
                    }

                    pbThumbnail.Size = new Size(newWidth, newHeight);
                    // StretchImage draws the whole bitmap into the computed box size.
                    pbThumbnail.SizeMode = PictureBoxSizeMode.StretchImage;
                    pbThumbnail.Image = _thumbnail;
                    // Integer halving centres the box; an odd difference leaves one pixel more on
                    // the right or bottom.
                    pbThumbnail.Left = (plThumbnail.Width - pbThumbnail.Width) / 2;
                    pbThumbnail.Top = (plThumbnail.Height - pbThumbnail.Height) / 2;
                }
            }));
        }

        /// <summary>
        /// Shows the bitmap at its pixel size, centred in the panel; a picture larger than the
        /// panel gets negative Left and Top, so it overhangs on all sides and panning reveals the
        /// rest.
        /// </summary>
        private void SetOriginal()
        {
            _viewmode = PreviewMode.Original;
            this.Invoke(new FormInvokeControl(() =>
            {
                if (_thumbnail != null)
                {
                    pbThumbnail.Size = new Size(_thumbnail.Width, _thumbnail.Height);
                    pbThumbnail.SizeMode = PictureBoxSizeMode.Normal;
                    pbThumbnail.Left = (plThumbnail.Width - pbThumbnail.Width) / 2;
                    pbThumbnail.Top = (plThumbnail.Height - pbThumbnail.Height) / 2;
                    // A 32bpp copy: the 24bpp bitmap of a JPEG is not drawn by the box at its own size.
                    pbThumbnail.Image = new Bitmap(_thumbnail);
                }
            }));
        }

        /// <summary>
        /// Returns at once; the thread it starts resolves the URLs, which may block on ReadHtml,
        /// then runs the thumbnail and full-image stages in order, hides the progress bar and
        /// clears _threadLoadPicturePage.
        /// </summary>
        public void Download(string url, PreviewService type)
        {
            _url = url;

            _threadLoadPicturePage = new Thread(new ThreadStart(() => {
                // Shows an empty bar while the URLs are being resolved; Maximum stays 0 until a
                // stage's response reports its length, and any exception from the bar is ignored.
                this.Invoke(new FormInvokeControl(() =>
                {
                    try {
                        pbDownload.Value = 0;
                        pbDownload.Maximum = 0;
                        pbDownload.Visible = true;
                    } catch {
                    }
                }));

                switch( type )
                {
                // A plain image link is fetched as is, in a single stage.
                case PreviewService.NormalImage:
                    _imageUrl = url;
                    break;

                case PreviewService.TwitPic:
                {
                        // The photo id is the text after the last slash: ".../abc12" gives
                        // "abc12", while a link ending in a slash gives an empty id.
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        _thumbUrl = string.Format("http://twitpic.com/show/{0}/{1}", "thumb", photoid);
                        _imageUrl = string.Format("http://twitpic.com/show/{0}/{1}", "large", photoid);
                    }
                    break;

                case PreviewService.TweetPhoto:
                    // The whole original link goes in the url parameter; TweetPhoto, Plixi and
                    // Lockerz build the same two URLs and differ only in the size parameter.
                    _thumbUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "thumbnail", url);
                    _imageUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "medium", url);
                    break;

                case PreviewService.Plixi:
                    _thumbUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "thumbnail", url);
                    _imageUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "medium", url);
                    break;

                case PreviewService.Lockerz:
                    _thumbUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "thumbnail", url);
                    _imageUrl = string.Format("http://api.plixi.com/api/TPAPI.svc/imagefromurl?size={0}&url={1}", "medium", url);
                    break;

                case PreviewService.Movapic:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // Thumbnail and full image share the id and differ by the "t" or "s"
                        // prefix before the underscore.
                        _thumbUrl = string.Format("http://image.movapic.com/pic/{0}_{1}.jpeg",  "t", photoid);
                        _imageUrl = string.Format("http://image.movapic.com/pic/{0}_{1}.jpeg",  "s", photoid);
                    }
                    break;

                case PreviewService.Fotolife:
                    {
                        // The full-image URL comes from the page HTML, while the thumbnail URL is
                        // built from the link's last two path segments.
                        string result = ReadHtml(url);
                        if(string.IsNullOrEmpty(result) == false){
                            _imageUrl = GetImageUrlForFotolife(result);
                        }

                        // The last segment must hold at least eight characters or Substring
                        // throws. For ".../user/12345678abc", userid is "user", date "12345678"
                        // and photoid "abc", so the thumbnail is
                        // ".../fotolife/u/user/12345678/12345678abc.jpg", with {0} left unused.
                        string[] urls = url.Split('/');
                        string userid = urls[urls.Length - 2];
                        string date = urls[urls.Length - 1].Substring(0, 8);
                        string photoid = urls[urls.Length - 1].Substring(8);
                        _thumbUrl = string.Format("http://img.f.hatena.ne.jp/images/fotolife/{4}/{1}/{3}/{3}{2}.jpg", new object[] { "", userid, photoid, date, userid[0].ToString() });
                    }
                    break;

                case PreviewService.Twitgoo:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // Both URLs come from the info API reply; ReadHtml strips newlines, so the
                        // reply is one line and each greedy (.+) runs to the last matching closing
                        // tag.
                        string result = ReadHtml(string.Format("http://twitgoo.com/api/message/info/{0}",photoid));
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            Regex rx = new Regex(@"<thumburl>(.+)</thumburl>");
                            Match m = rx.Match(result);
                            if (m.Success)
                            {
                                _thumbUrl = m.Groups[1].ToString();
                            }
                            Regex rx1 = new Regex(@"<imageurl>(.+)</imageurl>");
                            Match m1 = rx1.Match(result);
                            if (m1.Success)
                            {
                                _imageUrl = m1.Groups[1].ToString();
                            }
                        }
                    }
                    break;

                case PreviewService.YFrog:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // The thumbnail comes from the id pattern, the full image from the xmlInfo
                        // reply.
                        _thumbUrl = string.Format("http://yfrog.com/{0}.th.jpg", photoid);

                        string result = ReadHtml(string.Format("http://yfrog.com/api/xmlInfo?path={0}", photoid));
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            _imageUrl = GetImageUrlForYFrog(result);
                        }
                    }
                    break;

                case PreviewService.instagram:
                    {
                        string result = ReadHtml(url);
                        // No thumbnail stage; only the image found in the page is fetched.
                        _thumbUrl = "";

                        if (string.IsNullOrEmpty(result) == false)
                        {
                             _imageUrl = GetImageUrlForInstagram(result);
                        }
                    }
                    break;

                case PreviewService.ImgLy:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        _thumbUrl = string.Format("http://img.ly/show/{0}/{1}", "thumb", photoid);
                        _imageUrl = string.Format("http://img.ly/show/{0}/{1}", "medium", photoid);
                    }
                    break;

                case PreviewService.Mobypicture:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        _thumbUrl = string.Format("http://moby.to/{1}:{0}", "thumbnail", photoid);
                        _imageUrl = string.Format("http://moby.to/{1}:{0}", "small", photoid);
                    }
                    break;

                case PreviewService.Flickr:
                    {
                        // _thumbUrl is cleared only when the page was read; otherwise both URLs
                        // keep their earlier values.
                        string result = ReadHtml(url);
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            _thumbUrl = "";
                            _imageUrl = GetImageUrlForFlickr(result);
                        }
                    }
                    break;

                case PreviewService.pic_im:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        _thumbUrl = "";
                        // {0} is not used by the format; the single stage fetches this URL.
                        _imageUrl = string.Format("http://pic.im/website/thumbnail/{1}", "", photoid);
                    }
                    break;

                case PreviewService.imgur:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // The size letter is appended to the id: id "abc" gives "abcs.jpg" for the
                        // thumbnail and "abcl.jpg" for the full image.
                        _thumbUrl = string.Format("http://i.imgur.com/{1}{0}.jpg", "s", photoid);
                        _imageUrl = string.Format("http://i.imgur.com/{1}{0}.jpg", "l", photoid);
                    }
                    break;

                case PreviewService.Ow_ly:
                    {
                        // Single stage; {0} is not used by the format.
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        _thumbUrl = "";
                        _imageUrl = string.Format("http://static.ow.ly/photos/thumb/{1}.jpg", "", photoid);
                    }
                    break;

                case PreviewService.Twipple:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // The id pattern alone gives both sizes, with no network call.
                        _thumbUrl = string.Format("http://p.twipple.jp/show/thumb/{0}", photoid);
                        _imageUrl = string.Format("http://p.twipple.jp/show/orig/{0}", photoid);
                    }
                    break;

                case PreviewService.Picplz:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // The reply's first element must have a "result" of "ok"; the full image
                        // is taken from the "640r" file entry of the first picture and the
                        // thumbnail from the "100sh" entry.
                        string result = ReadHtml(string.Format("http://picplz.com/api/v2/pic.json?shorturl_ids={0}",photoid));
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            JsonObject jsonobj = Json.Json.Parse(result)[0];
                            if( jsonobj["result"] != null ){
                                if(jsonobj["result"].Value == ("ok")){
                                    _imageUrl = jsonobj["value"]["pics"][0]["pic_files"]["640r"]["img_url"].Value;
                                    _thumbUrl = jsonobj["value"]["pics"][0]["pic_files"]["100sh"]["img_url"].Value;
                                }
                            }
                        }
                    }
                    break;

                case PreviewService.PhotoZou:
                    {
                        string photoid = url.Substring(url.LastIndexOf('/') + 1);
                        // Both URLs come from the photo_info reply, matched by tag name as for
                        // Twitgoo.
                        string result = ReadHtml(string.Format("http://api.photozou.jp/rest/photo_info?photo_id={0}",photoid));
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            Regex rx = new Regex(@"<thumbnail_image_url>(.+)</thumbnail_image_url>");
                            Match m = rx.Match(result);
                            if (m.Success)
                            {
                                _thumbUrl = m.Groups[1].ToString();
                            }
                            Regex rx1 = new Regex(@"<original_image_url>(.+)</original_image_url>");
                            Match m1 = rx1.Match(result);
                            if (m1.Success)
                            {
                                _imageUrl = m1.Groups[1].ToString();
                            }
                        }
                    }
                    break;

                case PreviewService.SkydriveImage:
                    {
                        // The image URL is the src of the page's img element whose id is
                        // post_image, found by GetImageUrlForTwipple.
                        string result = ReadHtml(url);
                        if (string.IsNullOrEmpty(result) == false)
                        {
                            _imageUrl = GetImageUrlForTwipple(result);
                        }
                        _thumbUrl = "";
                    }
                    break;
                }

                Application.DoEvents();

                // First stage: runs only when the service gave a thumbnail URL.
                if( string.IsNullOrEmpty(_thumbUrl) == false ){
                    _asyncDownload = new AsyncWebRequest();
                    try
                    {
                        // ダウンロードスレッド
                        _asyncDownload.Url = _thumbUrl;
                        // Called when the response arrives; the bar's range becomes the reported
                        // content length.
                        _asyncDownload.ResponseFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = true;
                                pbDownload.Value = 0;
                                pbDownload.Maximum = _asyncDownload.ContentLength;

                            }));
                        };
                        // The bar shows the bytes buffered so far; a value beyond Maximum makes
                        // the ProgressBar throw, which is caught here and only stored.
                        _asyncDownload.ReadingFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                try
                                {
                                    pbDownload.Value = (int)responseData.Length;
                                }
                                catch (System.ObjectDisposedException ex) { _message = ex.Message; }
                                catch (Exception ex) { _message = ex.Message; }
                            }));
                        };
                        _asyncDownload.CompleteFunction = () =>
                        {
                            // Stream以降をPictureBoxに流し込む
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = false;
                                // The bitmap is decoded from the whole downloaded stream, copied
                                // into a stream of its own that stays open for the bitmap's life,
                                // as GDI+ asks. The later stage replaces the earlier picture.
                                _thumbnail = new Bitmap(new MemoryStream(responseData.ToArray()));
                                SetFit();
                                this.BackColor = Color.Gray;
                                pbThumbnail.Visible = true;
                            }));
                        };
                        // With a full-image stage still to come, a thumbnail failure shows no
                        // message, since the second stage may still succeed.
                        _asyncDownload.ErrorFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = false;
                                this.BackColor = Color.Gray;
                                if (string.IsNullOrEmpty(_imageUrl))
                                {
                                    MessageBox.Show(Language.GetString("Picture", "FAILED_LOAD_IMAGE"), "Frother");
                                }
                            }));
                        };
                        // Each stage gets a fresh stream. The progress and completion callbacks
                        // read responseData, so they always see the stream of the stage in
                        // progress.
                        responseData = new MemoryStream();
                        _asyncDownload.DataStream = responseData;
                        // Handed to AsyncWebRequest as a setting for its reading callback.
                        _asyncDownload.CallReadingFunctionCount = 5;

                        // Polling every 300 ms keeps the stages strictly sequential, so
                        // responseData is not replaced while the callbacks of a stage still use
                        // it.
                        _asyncDownload.BeginDownload();
                        while (_asyncDownload.IsCompleted == false)
                        {
                            Thread.Sleep(300);
                        }
                        // Cleared so that the close and abort paths skip a request that has
                        // finished.
                        _asyncDownload = null;

                        // The bitmap was decoded from a copied array, so closing the stage buffer
                        // does not affect it.
                        responseData.Close();
                    }
                    catch (System.Net.WebException ex) { _message = ex.Message; }
                    catch (System.ObjectDisposedException ex) { _message = ex.Message; }
                    catch (Exception ex) { _message = ex.Message; }
                }
                // Second stage: the full image, which replaces the thumbnail when it completes.
                if (string.IsNullOrEmpty(_imageUrl) == false)
                {
                    _asyncDownload = new AsyncWebRequest();
                    try
                    {
                        // ダウンロードスレッド
                        _asyncDownload.Url = _imageUrl;
                        _asyncDownload.ResponseFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = true;
                                pbDownload.Value = 0;
                                pbDownload.Maximum = _asyncDownload.ContentLength;

                            }));
                        };
                        _asyncDownload.ReadingFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                try
                                {
                                    pbDownload.Value = (int)responseData.Length;
                                }
                                catch (System.ObjectDisposedException ex) { _message = ex.Message; }
                                catch (Exception ex) { _message = ex.Message; }
                            }));
                        };
                        _asyncDownload.CompleteFunction = () =>
                        {
                            // Stream以降をPictureBoxに流し込む
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = false;
                                // The thumbnail that this picture replaces is disposed once the
                                // box shows the new one.
                                Image previous = _thumbnail;
                                _thumbnail = new Bitmap(new MemoryStream(responseData.ToArray()));
                                SetFit();
                                if (previous != null)
                                {
                                    previous.Dispose();
                                }
                                this.BackColor = Color.Gray;
                                pbThumbnail.Visible = true;
                            }));
                        };
                        _asyncDownload.ErrorFunction = () =>
                        {
                            this.Invoke(new FormInvokeControl(() =>
                            {
                                pbDownload.Visible = false;
                                this.BackColor = Color.Gray;
                                // No later stage follows, so any failure here is reported.
                                MessageBox.Show(Language.GetString("Picture", "FAILED_LOAD_IMAGE"), "Frother");
                            }));
                        };
                        responseData = new MemoryStream();
                        _asyncDownload.DataStream = responseData;
                        _asyncDownload.CallReadingFunctionCount = 5;

                        _asyncDownload.BeginDownload();
                        while (_asyncDownload.IsCompleted == false)
                        {
                            Thread.Sleep(300);
                        }
                        _asyncDownload = null;

                        responseData.Close();
                    }
                    catch (System.Net.WebException ex) { _message = ex.Message; }
                    catch (System.ObjectDisposedException ex) { _message = ex.Message; }
                    catch (Exception ex) { _message = ex.Message; }
                }

                // Runs after both stages, even when neither ran because no URL was resolved.
                this.Invoke(new FormInvokeControl(() =>
                {
                    pbDownload.Visible = false;
                }));
                // Cleared last so that the Close menu item closes the form instead of stopping a
                // load.
                _threadLoadPicturePage = null;
            }));

            // A background thread does not keep the process alive once the forms are gone.
            _threadLoadPicturePage.IsBackground = true;
            _threadLoadPicturePage.Start();
        }

        // HTMLの取得
        private string ReadHtml(string url)
        {
            // Tries a GET up to three times and returns the body of the first successful response,
            // or "" when every attempt fails; it shows a message in that case.
            string resultText = "";

	        for(int retry_count=0; retry_count < 3; retry_count++ ){
                WebRequest req = WebRequest.Create(url);
                req.Method = "GET";
                // Each attempt may wait up to 60 seconds, so a dead host can block the worker for
                // about three minutes.
                req.Timeout = 60000;
                // An address-less WebProxy sends the request directly, bypassing any system proxy.
                if (Conf.ProxyEnabled == true)
                {
                    req.Proxy = new WebProxy(Conf.ProxyAddress);
                }
                else
                {
                    req.Proxy = new WebProxy();
                }

                ServicePoint servicePoint = ServicePointManager.FindServicePoint(url, req.Proxy);
                // Turns off the 100-Continue handshake on the connection point for this URL and
                // proxy.
                servicePoint.Expect100Continue = false;

                try{
                    WebResponse result = req.GetResponse();
                    using (Stream rs = result.GetResponseStream())
                    {
                        // HTML読み取り
                        using (StreamReader sr = new StreamReader(rs))
                        {
                            // Newlines and tabs are removed so the extractors' regexes see the
                            // page as one line; carriage returns stay.
                            resultText = sr.ReadToEnd().Replace("\n","").Replace("\t","");
                            sr.Close();
                        }
                        rs.Close();
                    }
                    result.Close();
                }
                catch (System.Net.WebException ex) { string message = ex.Message; continue; }
                catch (Exception ex) { string message = ex.Message; continue;}
                // Any response without an exception ends the retries, even when its body is empty.
                break;
            }
            
            // An empty page is reported the same way as a failed download.
            if (string.IsNullOrEmpty(resultText))
            {
                MessageBox.Show(Language.GetString("Picture", "FAILED_LOAD_PAGE"), "Frother");
            }
            return resultText;
        }

        /// <summary>
        /// Collects every img tag in document order and returns the src of the first one carrying
        /// class="foto", or "" when none does.
        /// </summary>
        private string GetImageUrlForFotolife( string html )
        {
            string result = "";

            List<string> imgs = new List<string>();
            Regex rx = new Regex(@"(<img[^>]+>)");
            string target = html;

            // Each search restarts on the text after the previous match, so each tag is taken once
            // and the loop ends when no tag is left.
            while (true)
            {
                Match m = rx.Match(target);
                if (m.Success == false )
                    break;

                imgs.Add(m.Groups[0].ToString());

                target = target.Substring(m.Groups[0].Index + m.Groups[0].Length);
            }
            for( int i = 0; i < imgs.Count; i++ )
            {
                // The attribute text must match exactly: class="foto big" or single quotes do not
                // match.
                Match m = System.Text.RegularExpressions.Regex.Match(imgs[i], @"class=""foto""");
                if (m.Success)
                {
                    Match m1 = System.Text.RegularExpressions.Regex.Match(imgs[i], @"src=""([^""]+)""");
                    if (m1.Success)
                    {
                        result = m1.Groups[1].ToString();
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan as for Fotolife, selecting the img tag with class="photo".
        /// </summary>
        private string GetImageUrlForInstagram(string html)
        {
            string result = "";

            List<string> imgs = new List<string>();
            Regex rx = new Regex(@"(<img[^>]+>)");
            string target = html;

            while (true)
            {
                Match m = rx.Match(target);
                if (m.Success == false)
                    break;

                imgs.Add(m.Groups[0].ToString());

                target = target.Substring(m.Groups[0].Index + m.Groups[0].Length);
            }
            for (int i = 0; i < imgs.Count; i++)
            {
                Match m = System.Text.RegularExpressions.Regex.Match(imgs[i], @"class=""photo""");
                if (m.Success)
                {
                    Match m1 = System.Text.RegularExpressions.Regex.Match(imgs[i], @"src=""([^""]+)""");
                    if (m1.Success)
                    {
                        result = m1.Groups[1].ToString();
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan, selecting the img tag with alt="photo".
        /// </summary>
        private string GetImageUrlForFlickr(string html)
        {
            string result = "";

            List<string> imgs = new List<string>();
            Regex rx = new Regex(@"(<img[^>]+>)");
            string target = html;

            while (true)
            {
                Match m = rx.Match(target);
                if (m.Success == false)
                    break;

                imgs.Add(m.Groups[0].ToString());

                target = target.Substring(m.Groups[0].Index + m.Groups[0].Length);
            }
            for (int i = 0; i < imgs.Count; i++)
            {
                Match m = System.Text.RegularExpressions.Regex.Match(imgs[i], "alt=\"photo\"");
                if (m.Success)
                {
                    Match m1 = System.Text.RegularExpressions.Regex.Match(imgs[i], @"src=""([^""]+)""");
                    if (m1.Success)
                    {
                        result = m1.Groups[1].ToString();
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan, selecting the img tag with id="post_image"; it is also used for SkydriveImage
        /// pages.
        /// </summary>
        private string GetImageUrlForTwipple(string html)
        {
            string result = "";

            List<string> imgs = new List<string>();
            Regex rx = new Regex(@"(<img[^>]+>)");
            string target = html;

            while (true)
            {
                Match m = rx.Match(target);
                if (m.Success == false)
                    break;

                imgs.Add(m.Groups[0].ToString());

                target = target.Substring(m.Groups[0].Index + m.Groups[0].Length);
            }
            for (int i = 0; i < imgs.Count; i++)
            {
                Match m = System.Text.RegularExpressions.Regex.Match(imgs[i], @"id=""post_image""");
                if (m.Success)
                {
                    Match m1 = System.Text.RegularExpressions.Regex.Match(imgs[i], @"src=""([^""]+)""");
                    if (m1.Success)
                    {
                        result = m1.Groups[1].ToString();
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the value of the first tg:full attribute, or "" when there is none.
        /// </summary>
        private string GetImageUrlForTwitgoo(string html)
        {
            string result = "";

            Regex rx = new Regex(@"tg:full=""([^""]+)""");
            Match m = rx.Match(html);
            if (m.Success)
            {
                result = m.Groups[1].ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns the trimmed text of the first image_link element, or "" when there is none.
        /// </summary>
        private string GetImageUrlForYFrog(string html)
        {
            string result = "";

            Regex rx = new Regex(@"<image_link>([^<]+)<\/image_link>");
            Match m = rx.Match(html);
            if (m.Success)
            {
                result = m.Groups[1].ToString().Trim();
            }

            return result;
        }

        private void miClose_Click(object sender, EventArgs e)
        {
            // A running loader means this press only cancels the download and stops the thread,
            // and the form stays open. The worker clears this field when it finishes, so the next
            // press closes the form.
            // Both fields are read once, because the worker clears them as it finishes.
            Thread loader = _threadLoadPicturePage;
            AsyncWebRequest download = _asyncDownload;
            if (loader != null)
            {
                if( download != null )
                {
                    // Stops the transfer so that no more callbacks arrive.
                    download.Abort();
                    _asyncDownload = null;
                }
                // The aborted worker never reaches its own final hide, so the bar is hidden here.
                if( pbDownload.Visible){
                    pbDownload.Visible = false;
                }
                loader.Abort();
                loader.Join();
                _threadLoadPicturePage = null;
            }
            else
            {
                Close();
            }
        }

        private void miDisp100P_Click(object sender, EventArgs e)
        {
            SetOriginal();
        }

        private void miDispFit_Click(object sender, EventArgs e)
        {
            SetFit();
        }

        /// <summary>
        /// Saves whichever bitmap is shown, the thumbnail if the full image has not arrived. The
        /// default name is the last segment of _imageUrl, so ".../abc.jpg" gives "abc.jpg". The
        /// format follows the chosen extension; the match is case-sensitive, so ".jpeg" or ".PNG"
        /// fall back to JPEG.
        /// </summary>
        private void miSavePic_Click(object sender, EventArgs e)
        {
            // Imageを保存
            if (_thumbnail != null)
            {
                using (SaveFileDialog sf = new SaveFileDialog())
                {
                    string[] urlParts = _imageUrl.Split('/');
                    
                    sf.Filter = "Jpeg files (*.jpg)|*.jpg|Png files (*.png)|*.png|Gif files (*.gif)|*.gif|All files (*.*)|*.*";
                    sf.FilterIndex = 1;
                    sf.FileName = urlParts[urlParts.Length - 1];

                    if (sf.ShowDialog() == DialogResult.OK)
                    {
                        System.Drawing.Imaging.ImageFormat type = System.Drawing.Imaging.ImageFormat.Jpeg;

                        switch( System.IO.Path.GetExtension(sf.FileName) )
                        {
                        case ".jpg":
                            type = System.Drawing.Imaging.ImageFormat.Jpeg;
                            break;
                        case ".png":
                            type = System.Drawing.Imaging.ImageFormat.Png;
                            break;
                        case ".gif":
                            type = System.Drawing.Imaging.ImageFormat.Gif;
                            break;
                        }
                        _thumbnail.Save(sf.FileName, type);
                    }
                }
            }
        }

        private void pbThumbnail_MouseDown(object sender, MouseEventArgs e)
        {
            // The pointer is kept in the form's coordinates, because the box moves under it.
            _tapPos = new Point(pbThumbnail.Left + e.X, pbThumbnail.Top + e.Y);
            // The box position at press time is the base that each move offsets from.
            _imgPos = new Point(pbThumbnail.Left, pbThumbnail.Top);
            _drag = true;
        }

        private void pbThumbnail_MouseMove(object sender, MouseEventArgs e)
        {
            if (_drag) {
                // The new position is the position at press time plus the pointer's movement in the
                // form. With the image at (0,54), a press at (100,100) and the pointer at
                // (130,90), the image moves to (30,44).
                pbThumbnail.Left = _imgPos.X + pbThumbnail.Left + e.X - _tapPos.X;
                pbThumbnail.Top = _imgPos.Y + pbThumbnail.Top + e.Y - _tapPos.Y;
            }
        }

        /// <summary>
        /// Applies the final move with the same formula as MouseMove, then ends the drag.
        /// </summary>
        private void pbThumbnail_MouseUp(object sender, MouseEventArgs e)
        {
            if (_drag) {
                pbThumbnail.Left = _imgPos.X + pbThumbnail.Left + e.X - _tapPos.X;
                pbThumbnail.Top = _imgPos.Y + pbThumbnail.Top + e.Y - _tapPos.Y;
            }
            _drag = false;
        }

        /// <summary>
        /// Reapplies the current mode; both modes recentre the box, so any panning is lost on
        /// resize.
        /// </summary>
        private void FormPicture_Resize(object sender, EventArgs e)
        {
            switch (_viewmode)
            {
                case PreviewMode.Original:
                    SetOriginal();
                    break;
                case PreviewMode.Fit:
                    SetFit();
                    break;
            }
        }

        /// <summary>
        /// Opens the link given to Download, not the resolved image URL.
        /// </summary>
        private void miOpenBrowser_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_url) == false)
            {
                FrotherUI.OpenBrowser(_url, false);
            }
        }
    }
}
