/*
 * Holds the inputs for one pick record, with each text field parsed into a typed value as it is
 * set. A successful employee id parse sets EmployeeId, which raises its own change notification
 * and then pushes this instance to EmployeeIdChanged before the text's notification follows.
 * Weight and outer count texts parse straight into their backing fields.
 */
using System;
using Prism.Mvvm;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZensaRix.Performance.Pick
{
    /// <summary>
    /// LOT単位に実績を登録するVM
    /// </summary>
    public class PickItemVM : BindableBase
    {
        #region プロパティ

        /// <summary>
        /// 社員Idの文字列
        /// </summary>
        public string EmployeeIdText
        {
            get => employeeIdText;
            set
            {
                employeeIdText = value;
                // A failed parse leaves EmployeeId at its previous value, so clearing the text or
                // typing "abc" keeps the old id. Each successful parse emits again, so typing "1"
                // then "12" gives two events.
                if (int.TryParse(employeeIdText, out var id))
                {
                    EmployeeId = id;
                }
                RaisePropertyChanged();
            }
        }
        private string employeeIdText;

        /// <summary>
        /// 重量の文字列
        /// </summary>
        public string KgsText
        {
            get => kgsText;
            set
            {
                kgsText = value;
                // The parse writes the kgs field directly, so only KgsText raises a change
                // notification and Kgs does not. Parsing follows the current culture.
                if (!float.TryParse(kgsText, out kgs))
                {
                    // Unparsable text such as "" or "x" gives 0, while the text itself is kept as
                    // typed.
                    kgs = 0;
                }
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Starts as "0" to match the initial kgs of 0.
        /// </summary>
        private string kgsText = "0";

        /// <summary>
        /// 外装数の文字列
        /// </summary>
        public string OuterCountText
        {
            get => outerCountText;
            set
            {
                outerCountText = value;
                if (!decimal.TryParse(outerCountText, out outerCount))
                {
                    // Invalid text gives 0, not the initial 1.
                    outerCount = 0;
                }
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Starts as "1" to match outerCount's initial 1.
        /// </summary>
        private string outerCountText = "1";

        /// <summary>
        /// 社員名
        /// </summary>
        public string EmployeeName
        {
            get => employeeName;
            set
            {
                employeeName = value;
                RaisePropertyChanged();
            }
        }
        private string employeeName;

        /// <summary>
        /// 社員Id
        /// </summary>
        public int? EmployeeId
        {
            get => employeeId;
            set
            {
                employeeId = value;
                RaisePropertyChanged();
                // This runs on every set with no equality check, so assigning the same id emits
                // again.
                employeeIdChangedSubject.OnNext(this);
            }
        }
        private int? employeeId;

        /// <summary>
        /// 重量[kg]
        /// </summary>
        public float Kgs
        {
            get => kgs;
            set
            {
                kgs = value;
                RaisePropertyChanged();
            }
        }
        private float kgs;

        /// <summary>
        /// 単位
        /// </summary>
        private string unitType = "kgs";

        /// <summary>
        /// 外装数
        /// </summary>
        public decimal OuterCount
        {
            get => outerCount;
            set
            {
                outerCount = value;
                RaisePropertyChanged();
            }
        }
        private decimal outerCount = 1;

        /// <summary>
        /// 内装数
        /// </summary>
        public decimal InnerCount
        {
            get => innerCount;
            set
            {
                innerCount = value;
                RaisePropertyChanged();
            }
        }
        private decimal innerCount;

        /// <summary>
        /// 社員Idが変わったイベント
        /// </summary>
        public IObservable<PickItemVM> EmployeeIdChanged => employeeIdChangedSubject.AsObservable();
        private Subject<PickItemVM> employeeIdChangedSubject = new Subject<PickItemVM>();
        #endregion
    }
}
