/*
 * Lets the user step through the machine's camera source groups, run a low-resolution live
 * preview, and take a photo from the camera or from supplied bytes, then crop a face thumbnail out
 * of that photo. Next releases the current MediaCapture and opens the following
 * MediaFrameSourceGroup, wrapping around at the end of the list. Preview toggles a loop that grabs
 * a frame about every 100 ms and shows a thumbnail 120 pixels high. Snap stops that loop and waits
 * for it, captures one frame, builds JPEG and lossless byte copies, finds the first face and crops
 * it, then signals PhotoTaken. SetPhoto runs the same photo-and-face steps on bytes supplied by
 * the caller. IsWorking and IsPreviewing decide which commands are enabled, and raise() makes the
 * commands check again.
 */
using Imageflow.Fluent;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Diagnostics;
using System.Linq;
using System.Printing;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ZensaRix.Utils;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.FaceAnalysis;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;


namespace ZensaRix.People.Employees
{
	public class EmployeeCameraViewModel : BindableBase
	{
		/* feilds to support capturing max resolution jpeg */
		private MediaCapture mediaCapture;
		/// <summary>
		/// Preview stream properties set during camera initialization; PreviewLoop will not start
		/// while this is null.
		/// </summary>
		private VideoEncodingProperties videoProperties;
		// Class used for detecting faces
		private FaceDetector faceDetector;
		/********************************/
		/* feilds to support preview */
		private bool showStats;
		/// <summary>
		/// Read by PreviewLoop on every pass; clearing it makes the loop exit after the frame it is
		/// working on.
		/// </summary>
		private bool isPreviewing;

		
		/********************************/
		private bool isWorking;
		private string message;
		private string cameraName;
		private bool hasFace;
		private byte[] faceBytes;
		private int? faceHeight;
		private int? faceWidth;
		/// <summary>
		/// Pixels used for the face crop. For small non-PNG input this is the original byte array,
		/// shared with PhotoBytes.
		/// </summary>
		private byte[] photoBytesLossless;
		private byte[] photoBytes;
		private int? photoWidth;
		private int? photoHeight;
		private string photoMediaType;
		private string photoSize;
		public bool ShowStats
		{
			get { return showStats; }

			set
			{
				showStats = value;
				RaisePropertyChanged(nameof(ShowStats));
			}
		}
		public bool IsPreviewing
		{
			get { return isPreviewing; }

			set
			{
				isPreviewing = value;
				RaisePropertyChanged(nameof(IsPreviewing));
			}
		}
		/// <summary>
		/// Every change calls raise(), so all three commands check their CanExecute again.
		/// </summary>
		public bool IsWorking
		{
			get { return isWorking; }

			set
			{
				isWorking = value;
				RaisePropertyChanged(nameof(IsWorking));
				raise();
			}
		}
		public string Message
		{
			get { return message; }

			set
			{
				message = value;
				RaisePropertyChanged(nameof(Message));
			}
		}
		public string CameraName
		{
			get { return cameraName; }

			set
			{
				cameraName = value;
				RaisePropertyChanged(nameof(CameraName));
			}
		}
		public bool HasFace
		{
			get { return hasFace; }

			set
			{
				hasFace = value;
				RaisePropertyChanged(nameof(HasFace));
			}
		}
		public byte[] FaceBytes
		{
			get { return faceBytes; }

			set
			{
				faceBytes = value;
				RaisePropertyChanged(nameof(FaceBytes));
			}
		}
		public int? FaceHeight
		{
			get { return faceHeight; }

			set
			{
				faceHeight = value;
				RaisePropertyChanged(nameof(FaceHeight));
			}
		}
		public int? FaceWidth
		{
			get { return faceWidth; }

			set
			{
				faceWidth = value;
				RaisePropertyChanged(nameof(FaceWidth));
			}
		}
		public byte[] PhotoBytes
		{
			get { return photoBytes; }

			set
			{
				photoBytes = value;
				RaisePropertyChanged(nameof(PhotoBytes));
			}
		}
		public int? PhotoWidth
		{
			get { return photoWidth; }

			set
			{
				photoWidth = value;
				RaisePropertyChanged(nameof(PhotoWidth));
			}
		}
		public int? PhotoHeight
		{
			get { return photoHeight; }

			set
			{
				photoHeight = value;
				RaisePropertyChanged(nameof(PhotoHeight));
			}
		}
		public string PhotoMediaType
		{
			get { return photoMediaType; }

			set
			{
				photoMediaType = value;
				RaisePropertyChanged(nameof(PhotoMediaType));
			}
		}
		public string PhotoSize
		{
			get { return photoSize; }

			set
			{
				photoSize = value;
				RaisePropertyChanged(nameof(PhotoSize));
			}
		}
		/// <summary>
		/// Emits true once ExecuteSnap has finished, after the face crop has been set.
		/// </summary>
		private Subject<bool> photoTakenSubject = new Subject<bool>();
		public IObservable<bool> PhotoTaken => photoTakenSubject.AsObservable();

		private BitmapImage photoImage;
		public BitmapImage PhotoImage
		{
			get
			{
				return photoImage;
			}


			set
			{
				photoImage = value;
				RaisePropertyChanged(nameof(PhotoImage));
			}
		}
		private BitmapImage previewImage;
		public BitmapImage PreviewImage
		{
			get
			{
				return previewImage;
			}


			set
			{
				previewImage = value;
				RaisePropertyChanged(nameof(PreviewImage));
			}
		}
		public DelegateCommand NextCommand { get; private set; }
		public DelegateCommand PreviewCommand { get; private set; }
		public DelegateCommand SnapCommand { get; private set; }
		/********************************/
		private int _groupSelectionIndex = -1;  // default: first

		public EmployeeCameraViewModel()
		{
			// Setup nav bar commands
			this.NextCommand = new DelegateCommand(this.ExecuteNext, this.CanNext);
			this.SnapCommand = new DelegateCommand(this.ExecuteSnap, this.CanSnap);
			this.PreviewCommand = new DelegateCommand(this.ExecutePreview, this.CanPreview);
			ShowStats = true;
		}

		/// <summary>
		/// Null or empty input clears every photo and face property. Otherwise the bytes are
		/// decoded to a SoftwareBitmap for sizing and face detection, Imageflow reads the MIME
		/// type, and the displayed and lossless copies are chosen before the face is cropped.
		/// </summary>
		public async Task SetPhoto(byte[] bytes)
		{
			Message = "";
			if (bytes == null || bytes.Length==0)
			{
				PhotoImage = null;
				Message = "no photo";
				HasFace = false;
				FaceBytes = null;
				FaceWidth = null;
				FaceHeight = null;
				PhotoBytes = null;
				PhotoWidth = null;
				PhotoHeight = null;
				PhotoSize = null;
				return;
			}
			SoftwareBitmap bmp;
			using (var stream = new InMemoryRandomAccessStream())
			{
				await stream.WriteAsync(bytes.AsBuffer());
				stream.Seek(0);
				var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
				bmp = await decoder.GetSoftwareBitmapAsync();
			}
			// Converts to premultiplied Bgra8, the same form the camera paths produce, so the
			// later steps always receive one pixel layout.
			if (bmp.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || bmp.BitmapAlphaMode == BitmapAlphaMode.Straight)
			{
				bmp = SoftwareBitmap.Convert(bmp, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
			}
			PhotoWidth = bmp.PixelWidth;
			PhotoHeight = bmp.PixelHeight;
			using var imageJob = new ImageJob();
			var imageInfo = await ImageJob.GetImageInfo(new BytesSource(bytes));
			PhotoMediaType = imageInfo.PreferredMimeType;
			// PNGs and files over 1,000,000 bytes are re-encoded to both a JPEG and a lossless
			// copy. For example, an 800,000-byte JPEG is used as-is for both, while a
			// 2,000,000-byte JPEG is re-encoded.
			if (PhotoMediaType == "image/png" || bytes.Length>1_000_000)
			{
				photoBytesLossless = await ImageTool.CopyToLosslessByteArray(bmp);
				PhotoBytes = await ImageTool.CopyToJpegByteArray(bmp);
			}
			else
			{
				photoBytesLossless = bytes;
				PhotoBytes = bytes;
			}
			// The trailing comma in the format divides by 1000. For example, a 245,760-byte JPEG
			// from a 1,536,000-byte lossless copy shows "246K <- 1,536K".
			PhotoSize = $"{PhotoBytes.Length:#,##0,}K <- {photoBytesLossless.Length:#,##0,}K";
			await SetPhotoInternal(PhotoBytes);
			// The face box comes from the decoded bitmap, and SetFace crops the lossless bytes.
			// Both have the same pixel size, so the coordinates line up.
			var face = await DetectFaceAsync(bmp);
			await SetFace(photoBytesLossless, face);
			bmp = null;
		}
		/// <summary>
		/// Disposes the stream behind the previous image before it is replaced. Any failure is
		/// shown in Message and clears PhotoImage.
		/// </summary>
		private async Task SetPhotoInternal(byte[] photoBuff) 
		{
			try
			{
				if (PhotoImage != null)
				{
					PhotoImage.StreamSource.Dispose();
				}
				var bitmap = ImageTool.MakeBitmap(photoBuff);
				PhotoImage = bitmap;
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				PhotoImage = null;
			}
		}
		
		/// <summary>
		/// Same replace-and-dispose pattern as SetPhotoInternal, applied to the preview thumbnail.
		/// </summary>
		private void SetPreview(BitmapImage bitmap)
		{
			try
			{
				if (PreviewImage != null)
				{
					PreviewImage.StreamSource.Dispose();
				}
				
				
				PreviewImage = bitmap;
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				PreviewImage = null;
			}
		}
		/// <summary>
		/// Turns the detected face box into a crop rectangle within the image, then cuts the
		/// lossless photo to a JPEG at most 300 pixels high. A null face or null bytes clears the
		/// face properties.
		/// </summary>
		private async Task SetFace(byte[] photoBytes, DetectedFace face)
		{
			if (face == null || photoBytes == null)
			{
				Message = "faceless";
				HasFace = false;
				FaceBytes = null;
				FaceWidth = null;
				FaceHeight = null;
				
				return;
			}
			Message = "face detected";
			int sx = 0;
			int sy = 0;
			// The crop starts at three times the face box and is then capped so it is never wider
			// than it is tall.
			var w = (int)face.FaceBox.Width * 3;
			var h = (int)face.FaceBox.Height * 3;
			if (w > h)
			{
				w = h;
			}
			// Example: box X=400, Y=300, W=100, H=120 gives w=300, h=360, centre (450,360),
			// sx=300, sy=180.
			int fcx = (int)(face.FaceBox.X + face.FaceBox.Width / 2);
			int fcy = (int)(face.FaceBox.Y + face.FaceBox.Height / 2);
			if (fcx - w / 2 > 0)
			{
				sx = fcx - w / 2;
			}
			else
			{
				// When a centred crop would run past the left edge, sx stays 0 and the width
				// reaches one box-width beyond the face. Example: X=20, W=100 gives w=220.
				w = (int)face.FaceBox.X + 2 * (int)face.FaceBox.Width;
			}
			if (fcy - h / 2 > 0)
			{
				sy = fcy - h / 2;
			}
			else
			{
				h = (int)face.FaceBox.Y + 2 * (int)face.FaceBox.Height;
			}
			using var job = new ImageJob();
			var imageInfo = await ImageJob.GetImageInfo(new BytesSource(photoBytes));

			// Clamps the crop to one pixel inside the right edge, using the dimensions Imageflow
			// reports for the bytes being cropped.
			if (sx + w >= imageInfo.ImageWidth)
			{
				w = (int)imageInfo.ImageWidth - sx - 1;
			}
			if (sy + h >= imageInfo.ImageHeight)
			{
				h = (int)imageInfo.ImageHeight - sy - 1;
			}
			// After clamping, a crop that is wider than tall is trimmed to a square, and sx moves
			// right by half the trimmed amount so the face stays centred.
			if (w > h)
			{
				sx += (w - h) / 2;
				w = h;
			}
			// Crop takes corner coordinates (x1, y1, x2, y2). In the traced example the crop is
			// (300,180)-(600,540), 300×360, which is scaled to 250×300 and encoded at quality 80.
			var buildResult = await job.Decode(photoBytes).Crop(sx, sy, sx + w, sy + h).ConstrainWithin(null, 300).EncodeToBytes(new MozJpegEncoder(80, false)).Finish().InProcessAsync();
			var faceBytes = buildResult.First.TryGetBytes();
			// HasFace depends on whether the encoder produced bytes, not only on whether a face
			// was detected.
			HasFace = faceBytes != null;
			FaceBytes = faceBytes != null ? faceBytes.Value.ToArray() : null;
			FaceWidth = faceBytes!=null? buildResult.First.Width : null;
			FaceHeight = faceBytes != null ? buildResult.First.Height : null;
		}

		/// <summary>
		/// Makes Next, Snap and Preview re-evaluate their enabled state after any change to
		/// IsWorking or IsPreviewing.
		/// </summary>
		private  void raise()
		{
			NextCommand.RaiseCanExecuteChanged();
			SnapCommand.RaiseCanExecuteChanged();
			PreviewCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Camera-switch exceptions are caught inside PickNextMediaSourceAsync and shown in
		/// Message.
		/// </summary>
		private async void ExecuteNext()
		{
			await this.PickNextMediaSourceAsync();
			this.raise();
		}
		private bool CanNext()
		{
			return !isWorking;
		}
		/// <summary>
		/// Holds the running preview loop so TakePhotoAsync can wait for it to release its low-lag
		/// capture.
		/// </summary>
		private Task previewTask = null;
		/// <summary>
		/// Toggles preview. Stopping only clears the flag, and the loop finishes on its own.
		/// </summary>
		private  void ExecutePreview()
		{   
			if(IsPreviewing)
			{
				IsPreviewing = false;
				raise();
				PreviewStop();
				previewTask = null;
			}
			else
			{
				IsPreviewing = true;
				previewTask = PreviewLoop();
			}
			
		}
		/// <summary>
		/// TakePhotoAsync stops any running preview first. The photo then goes through the same
		/// display, lossless-copy and face-crop steps as SetPhoto.
		/// </summary>
		private async void ExecuteSnap()
		{
			var sw = Stopwatch.StartNew();
			var softwareBitmap = await TakePhotoAsync();
			Message = "photo set from camera";
			PhotoWidth =(int)softwareBitmap.PixelWidth;
			PhotoHeight = (int)softwareBitmap.PixelHeight;
			PhotoMediaType = "image/jpg";
			photoBytesLossless = await ImageTool.CopyToLosslessByteArray(softwareBitmap);
			PhotoBytes = await ImageTool.CopyToJpegByteArray(softwareBitmap);
			PhotoSize = $"{PhotoBytes.Length:#,##0,}K <- {photoBytesLossless.Length:#,##0,}K";
			await SetPhotoInternal(PhotoBytes);
			sw.Stop();
			sw.Start();
			var face = await DetectFaceAsync(softwareBitmap);
			await SetFace(photoBytesLossless, face);
			sw.Stop();
			photoTakenSubject.OnNext(true);

		}
		/// <summary>
		/// Snap is enabled only while the preview is running.
		/// </summary>
		private bool CanSnap()
		{
			return isPreviewing && !isWorking;
		}
		
		/// <summary>
		/// Preview needs an initialized camera, which exists only after a successful Next.
		/// </summary>
		private bool CanPreview()
		{
			return mediaCapture != null && !isWorking;
		}


		/// <summary>
		/// Converts to Gray8 only when the detector supports it and returns the first face found.
		/// Null means no face, or an unsupported format with the reason in Message.
		/// </summary>
		private async  Task<DetectedFace> DetectFaceAsync(SoftwareBitmap originalBitmap)
		{
			if (faceDetector == null)
			{
				faceDetector = await FaceDetector.CreateAsync();
			}
			if (FaceDetector.IsBitmapPixelFormatSupported(BitmapPixelFormat.Gray8))
			{ 
				// Use FaceDetector.GetSupportedBitmapPixelFormats and IsBitmapPixelFormatSupported to dynamically
				// determine supported formats
				const BitmapPixelFormat faceDetectionPixelFormat = BitmapPixelFormat.Gray8;
				using var convertedBitmap = SoftwareBitmap.Convert(originalBitmap, faceDetectionPixelFormat);
				// Run face detection and retrieve face detection result
				return (await this.faceDetector.DetectFacesAsync(convertedBitmap)).FirstOrDefault();
			}
			else
			{
				Message = "PixelFormat is not supported by FaceDetector";
				return null;
			}
		}

		/// <summary>
		/// Use MediaCapture class to preview media.
		/// </summary>
		/// <returns></returns>
		private async Task PreviewLoop()
		{
			// Any capture or conversion exception ends the loop and is shown in Message.
			try
			{
				if (mediaCapture != null && videoProperties != null)
				{
					
					IsPreviewing = true;
					raise();

					
					// Prepare and capture photo
					var lowLagCapture = await this.mediaCapture.PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8));

					// Captures uncompressed Bgra8 frames until IsPreviewing is cleared.
					// FinishAsync then releases the low-lag capture so another one can be
					// prepared.
					while (this.IsPreviewing)
					{
						var sw = Stopwatch.StartNew();
						var capturedPhoto = await lowLagCapture.CaptureAsync();
						SoftwareBitmap softwareBitmap = capturedPhoto.Frame.SoftwareBitmap;
						if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || softwareBitmap.BitmapAlphaMode == BitmapAlphaMode.Straight)
						{
							softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
						}
						var x = softwareBitmap.PixelWidth;
						var y = softwareBitmap.PixelHeight;
						// The thumbnail is built and assigned on the UI dispatcher, and its task
						// is awaited before the frame is disposed.
						await Application.Current.Dispatcher.Invoke(async () =>
						{
							int newSize = 120;
							// Keeps the aspect ratio at a height of 120. For example, a 1920×1080
							// frame gives 120*1920/1080 = 213 pixels wide after integer division.
							int newX = 120 * x / y;
							var bmp = await ImageTool.CopyToBitmapImage(softwareBitmap, (uint)(newX), (uint)(newSize));
							SetPreview(bmp);
						});
						softwareBitmap?.Dispose();
						sw.Stop();
						// Spaces frames by about 100 ms plus capture and conversion time.
						await Task.Delay(100);
					}

					await lowLagCapture.FinishAsync();
				}
			}
			catch (Exception ex)
			{
				this.Message =ex.Message;
			}
		}

		/// <summary>
		/// Clears the flag without waiting; callers that need the loop finished await previewTask.
		/// </summary>
		private void PreviewStop()
		{
			IsPreviewing = false;
			raise();
		}


	   


		/// <summary>
		/// Captures a photo from the current MediaCapture.
		/// </summary>
		/// <returns>a task to enable await</returns>
		private async Task<SoftwareBitmap> TakePhotoAsync()
		{
			// Returns null when no camera is initialized.
			SoftwareBitmap writeableBitmap = null;

			if (this.mediaCapture != null)
			{
				// stop preview
				if (IsPreviewing)
				{
					PreviewStop();
					// Waits for the loop's FinishAsync before this method prepares its own low-lag
					// capture on the same device.
					if (previewTask != null)
					{
						await previewTask;
					}
				}
				// Prepare and capture photo
				var lowLagCapture = await this.mediaCapture.PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8));

				var capturedPhoto = await lowLagCapture.CaptureAsync();
				 writeableBitmap = capturedPhoto.Frame.SoftwareBitmap;
				if (writeableBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || writeableBitmap.BitmapAlphaMode == BitmapAlphaMode.Straight)
				{
					writeableBitmap = SoftwareBitmap.Convert(writeableBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
				}
				await lowLagCapture.FinishAsync();


				
			}
			return writeableBitmap;
		}

		/// <summary>
		/// IsWorking disables all commands during the switch, and the finally block re-enables them
		/// even after an error.
		/// </summary>
		private async Task PickNextMediaSourceAsync()
		{
			try
			{
				IsWorking = true;
				await this.PickNextMediaSourceWorkerAsync();
			}
			catch (Exception ex)
			{
				this.Message = "MediaCapture switch error: " + ex.Message;
			}
			finally
			{
				IsWorking = false;
			}
		}

		private async Task PickNextMediaSourceWorkerAsync()
		{
			// Release the current camera first
			await this.CleanupMediaCaptureAsync();

			var allGroups = (await MediaFrameSourceGroup.FindAllAsync()).ToList();

			// Moves to the next group and wraps around. For example, with two groups, index 1
			// becomes 2 and then resets to 0.
			this._groupSelectionIndex = (this._groupSelectionIndex + 1);

			try
			{
				if (allGroups.Count == 0)
				{
					this.Message = "No camera found";
				}
				else
				{
					// Need a valid _groupSelection
					if (this._groupSelectionIndex >= allGroups.Count)
					{
						this._groupSelectionIndex = 0;
					}

					await this.InitializeMediaCaptureAsync(allGroups[this._groupSelectionIndex]);
				}
			}
			catch (Exception ex)
			{
				this.Message = "Camera initialization error: " + ex.Message;
				// A failed initialization releases the half-built capture, so CanPreview stays
				// false.
				await this.CleanupMediaCaptureAsync();
			}
		}

		/// <summary>
		/// Writes the backing field directly, so no change notification or command refresh follows.
		/// </summary>
		private void MediaCapture_Failed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
		{
			this.Message = "MediaCapture failed: " + errorEventArgs.Message;
			isPreviewing = false;
		}

		/// <summary>
		/// Initialize MediaCapture.
		/// </summary>
		/// <param name="sourceGroup">The group of the source this MediaCapture should be initialized with.</param>
		/// <returns></returns>
		private async Task InitializeMediaCaptureAsync(MediaFrameSourceGroup sourceGroup)
		{
			if (faceDetector == null)
			{
				faceDetector = await FaceDetector.CreateAsync();
			}
			// Initializes only when no capture exists. The worker has already cleaned up, so this
			// normally holds.
			if (mediaCapture == null)
			{
				// Get information about the source group
				this.CameraName = sourceGroup.DisplayName;

				// Initialize MediaCapture
				this.mediaCapture = new MediaCapture();
				this.mediaCapture.Failed += this.MediaCapture_Failed;

				// Opens the group video-only with exclusive control, and frames are kept in CPU
				// memory, where the code reads them as Frame.SoftwareBitmap.
				var settings = new MediaCaptureInitializationSettings()
				{
					SourceGroup = sourceGroup,
					SharingMode = MediaCaptureSharingMode.ExclusiveControl,   // Only one at a time
					StreamingCaptureMode = StreamingCaptureMode.Video,		  // Excludes Audio
					MemoryPreference = MediaCaptureMemoryPreference.Cpu
				};

				await this.mediaCapture.InitializeAsync(settings);

				var controller = this.mediaCapture.VideoDeviceController;
				{
					this.videoProperties = controller.GetMediaStreamProperties(MediaStreamType.VideoPreview) as VideoEncodingProperties;
				}

			}
		}

		/// <summary>
		/// Detaches the Failed handler and clears the field. The using block disposes the old
		/// capture once the block ends.
		/// </summary>
		private async Task CleanupMediaCaptureAsync()
		{
			this.IsWorking = true;

			if (this.mediaCapture != null)
			{
				// Cleanup MediaCapture object
				using (var mediaCapture = this.mediaCapture)
				{
					{
						
						this.mediaCapture.Failed -= this.MediaCapture_Failed;
						this.mediaCapture = null;


					}
				}
			}
			IsPreviewing = false;
			this.IsWorking = false;
		}
	}
}
