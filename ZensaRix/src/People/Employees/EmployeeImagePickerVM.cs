/*
 * Lets a user view and replace an employee's stored HD photo and face thumbnail. LoadAsync fetches
 * both stored images and gives the photo to the camera view model, which detects a face. A new
 * photo can come from a file or a camera snap; either way it fills the pending newHdBytes and
 * newFaceBytes. ExecuteSave uploads whatever is pending through the message stream and then clears
 * it. targetLoadId guards against overlapping loads, so results are applied only if no later
 * LoadAsync has started.
 */
using Microsoft.Win32;
using Prism.Commands;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using GalviVan.UI;
using Yummy.Employees;
using Yummy.Types;
using ZensaRix.Utils;

namespace ZensaRix.People.Employees
{
    public class EmployeeImagePickerVM : NavigationViewModelBase
    {
        readonly IMessageStream mediator;
        /// <summary>
        /// Set only at the end of a LoadAsync that was not overtaken; uploads target this id, which
        /// stays -1 until then.
        /// </summary>
        private int employeeId = -1;
        /// <summary>
        /// Id of the most recent LoadAsync request; an earlier call stops applying its results once
        /// this changes.
        /// </summary>
        private int targetLoadId = -1;
        readonly IEmployeeImageQuery employeeQuery;
        /// <summary>
        /// Pending images to upload; CanSave is true while either is non-null, and clearImages or
        /// any finished save resets both.
        /// </summary>
        private byte[] newHdBytes;
        private byte[] newFaceBytes;
        private string employeeName;
        private string message;
        private bool isLoading;
        private bool detectedBetterFace;
        private IDisposable snapSubscription;

        public EmployeeImagePickerVM(IMessageStream mediator, IEmployeeImageQuery employeeQuery)
        {
            Title = "Employee photo";

            this.mediator = mediator;
            this.employeeQuery = employeeQuery;

            ChangePhotoCommand = new DelegateCommand(ExecuteChangePhoto);
            UseDetectedFaceCommand = new DelegateCommand(ExecuteUseDetectedFace);
            SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
            GoBackCommand = new DelegateCommand(ExecuteGoBack);

            CameraVM = new EmployeeCameraViewModel();
            // Each PhotoTaken notification runs snapHandler, which takes the camera's current
            // photo and face as the pending bytes.
            snapSubscription = CameraVM.PhotoTaken.Subscribe(snapHandler);
        }

        public string Title { get; private set; }

        /// <summary>
        /// Byte length of the displayed face image, or null when none is shown; LoadAsync compares
        /// detected faces against it.
        /// </summary>
        public int? FaceSize { get; set; }

        public int? PhotoSize { get; set; }

        public BitmapImage FaceImage { get; set; }

        public EmployeeCameraViewModel CameraVM { get; set; }

        public string EmployeeName 
        { 
            get => employeeName;
            set
            {
                employeeName = value;
                RaisePropertyChanged();
            }
        }

        public string Message
        { 
            get => message;
            set
            {
                message = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                RaisePropertyChanged();
            }
        }

        public bool DetectedBetterFace
        {
            get => detectedBetterFace;
            set
            {
                detectedBetterFace = value;
                RaisePropertyChanged();
            }
        }

        public DelegateCommand ChangePhotoCommand { get; private set; }

        public DelegateCommand GoBackCommand { get; private set; }

        public DelegateCommand UseDetectedFaceCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        /// <summary>
        /// Reads the chosen file, converts it through ImageTool and passes it to the camera view
        /// model for face detection. On success the camera's photo becomes the pending HD image
        /// and, when a face is found, its crop becomes the pending face. Read or conversion errors
        /// are shown in Message. Cancelling the dialog still re-evaluates the save command and
        /// clears DetectedBetterFace.
        /// </summary>
        private async void ExecuteChangePhoto()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Pictures|*.jpeg;*.jpg;*.png";
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    var imgSource = await ImageTool.GenerateHDPhotoBytesLossless(System.IO.File.ReadAllBytes(openFileDialog.FileName));

                    // Clearing after the conversion rather than before keeps the previous images
                    // when reading or converting the file throws.
                    clearImages();

                    await this.CameraVM.SetPhoto(imgSource);

                    // Takes the camera's stored bytes rather than imgSource, so the pending HD
                    // image is whatever SetPhoto kept.
                    newHdBytes = CameraVM.PhotoBytes;

                    if (CameraVM.HasFace)
                    {
                        newFaceBytes = CameraVM.FaceBytes;
                        setFace(newFaceBytes);
                    }
                    else
                    {
                        Message = "No face was detected";
                    }
                }
                catch (Exception e)
                {
                    Message = e.Message;
                }
            }

            SaveCommand.RaiseCanExecuteChanged();
            DetectedBetterFace = false;
        }

        private void ExecuteGoBack()
        {
            stateSubject.OnNext(ScreenStates.Done);
        }

        /// <summary>
        /// Adopts the face that LoadAsync detected in the stored photo and asks the user to save
        /// it.
        /// </summary>
        private void ExecuteUseDetectedFace()
        {
            if (CameraVM.HasFace)
            {
                newFaceBytes = CameraVM.FaceBytes;
                setFace(newFaceBytes);
                // PhotoSize is a nullable int, so this comparison is false when it is null, and
                // the pending HD bytes are then left unchanged.
                if (CameraVM.PhotoBytes.Length < PhotoSize)
                {
                    newHdBytes = CameraVM.PhotoBytes;
                }

                Message = "Click save to update photo";
            }

            DetectedBetterFace = false;
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Uploads the HD photo when one is pending, then always uploads a face image, generating
        /// it from the HD bytes when no face is pending. Both uploads must succeed for "Saved"; mes
        /// starts as EmptySuccess, so a face-only save depends only on the face upload. The pending
        /// bytes are cleared whatever the outcome.
        /// </summary>
        private async void ExecuteSave()
        {
            if(!CanSave())
            {
                Message = "Nothing new to save.";
                return;
            }

            ResultMessage mes = ResultMessage.EmptySuccess;
            Message = "Uploading photo, please wait...";

            if (newHdBytes != null)
            {
                var com = new UploadEmployeePhotoOperation(Guid.NewGuid(), employeeId, newHdBytes, ImageSize.HD);
                mes = await mediator.SendAsync(com);
            }

            // Reached only with HD bytes pending, because CanSave required at least one of the two
            // to be non-null.
            if (newFaceBytes == null)
            {
                newFaceBytes = await ImageTool.GenerateFaceBytes(newHdBytes);
            }

            var face = new UploadEmployeePhotoOperation(Guid.NewGuid(), employeeId, newFaceBytes, ImageSize.Face);
            var psmall = await mediator.SendAsync(face);

            if (mes.Success && psmall.Success)
            {
                Message = "Saved";
            }
            else
            {
                Message = "Photo was not saved correctly, try again";
            }

            newFaceBytes = null;
            newHdBytes = null;
            SaveCommand.RaiseCanExecuteChanged();
            DetectedBetterFace = false;
        }

        private bool CanSave()
        {
            return newHdBytes != null || newFaceBytes != null;
        }

        /// <summary>
        /// Resets the view, waits briefly, then fetches the stored face and photo in parallel. Each
        /// step that applies results first checks that targetLoadId still equals this employee's
        /// id. Example: loading 7 and then 9 in quick succession leaves targetLoadId at 9, so the
        /// call for 7 skips its fetch and never sets employeeId.
        /// </summary>
        public async Task LoadAsync(EmployeeSummary emp)
        {
            clearImages();
            SaveCommand.RaiseCanExecuteChanged();

            EmployeeName = null;

            DetectedBetterFace = false;

            targetLoadId = emp.EmployeeId;
            IsLoading = true;

            await CameraVM.SetPhoto(null);

            //wait a bit so that loadings dont clash and camera is not hit twice
            await Task.Delay(100);

            if (targetLoadId == emp.EmployeeId)
            {
                try
                {
                    EmployeeName = $"[{emp.EmployeeId}] {emp.DisplayName}";

                    var faceTask = employeeQuery.GetFace(emp.EmployeeId);
                    var photoTask = employeeQuery.GetPhoto(emp.EmployeeId);

                    await Task.WhenAll(faceTask, photoTask);

                    // WhenAll has already waited for both tasks, so these awaits only read the
                    // results.
                    var face = await faceTask;
                    var photo = await photoTask;

                    if (targetLoadId == emp.EmployeeId && photo.Success)
                    {
                        await CameraVM.SetPhoto(photo.Result);
                    }

                    if (targetLoadId == emp.EmployeeId && face.Success)
                    {
                        FaceImage = ImageTool.MakeBitmap(face.Result);
                        FaceSize = face.Result.Length;
                        RaisePropertyChanged("FaceImage");
                        RaisePropertyChanged("FaceSize");
                    }

                    // Cleared before the better-face check, so afterwards only that check's
                    // message, or none, remains.
                    this.Message = "";

                    if (targetLoadId == emp.EmployeeId)
                    {
                        var detectedFace = CameraVM.HasFace;
                        // Flags a better face when any of these holds: the detected crop is under
                        // half the stored face's bytes, it is more than twice the stored face's
                        // pixel width, the camera photo is smaller than PhotoSize, or the stored
                        // face is shorter than both the Face size-table height and the detected
                        // face. Example: a 40000-byte stored face and a 15000-byte crop give 30000
                        // < 40000, so the flag is set. Comparisons involving null are false.
                        if (detectedFace
                            && (CameraVM.FaceBytes.Length * 2 < FaceSize
                            || CameraVM.FaceWidth > FaceImage?.PixelWidth * 2
                            || CameraVM.PhotoBytes.Length < PhotoSize
                            || (FaceImage?.PixelHeight < ImageSizeUtils.ImageDimensionsTable[ImageSize.Face].Item2 && FaceImage?.PixelHeight < CameraVM.FaceHeight)))
                        {
                            Message = "detected a more efficient face";
                            DetectedBetterFace = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Message = e.Message;
                }
            }

            // employeeId changes only for the latest request, so saves go to the most recently
            // requested employee.
            if (targetLoadId == emp.EmployeeId)
            {
                employeeId = emp.EmployeeId;
            }
            // Every call ends here, overtaken or not, clearing IsLoading and re-evaluating the
            // save command.
            IsLoading = false;
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles a camera snap by clearing the old images and queueing the snapped photo, plus
        /// its face when one was found.
        /// </summary>
        private void snapHandler(bool mock)
        {
            clearImages();

            newHdBytes = CameraVM.PhotoBytes;
            if (CameraVM.HasFace)
            {
                newFaceBytes = CameraVM.FaceBytes;
                setFace(newFaceBytes);
                Message = "";
            }
            else
            {
                Message = "No face was detected";
            }

            SaveCommand.RaiseCanExecuteChanged();
            DetectedBetterFace = false;
        }

        /// <summary>
        /// Disposes the face bitmap's stream before dropping it, resets the sizes and pending
        /// bytes, and notifies bindings; afterwards CanSave is false.
        /// </summary>
        private void clearImages()
        {
            FaceImage?.StreamSource.Dispose();
            FaceImage = null;
            PhotoSize = null;
            FaceSize = null;
            newHdBytes = null;
            newFaceBytes = null;

            RaisePropertyChanged("FaceImage");
            RaisePropertyChanged("PhotoSize");
            RaisePropertyChanged("FaceSize");
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Replaces the displayed face with a bitmap built from the bytes and records their length
        /// as FaceSize; the pending bytes are not changed here.
        /// </summary>
        private void setFace(byte[] bytes)
        {
            FaceImage?.StreamSource.Dispose();
            FaceImage = ImageTool.MakeBitmap(bytes);
            RaisePropertyChanged("FaceImage");
            FaceSize = bytes.Length;
            RaisePropertyChanged("FaceSize");
        }
    }
}
