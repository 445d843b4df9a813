/*
 * Keeps field app settings on the local machine, using a SettingTool created with local set to
 * true. The constructor reads each value once into a private field, using a key named after its
 * property, and substitutes a fixed fallback wherever the tool returns null. After that, the
 * getters only return the cached fields and never read the store again. Each setter assigns its
 * field and then saves it straight away, so every change, including each counter step, is written
 * on its own.
 */
namespace Yummy.App
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Yummy.Central;
    using Yummy.Logging;
    using Yummy.Types;

    public class FieldAppLocalSettings
    {
        /// <summary>
        /// Owned by this instance and used both by the constructor's reads and by every setter.
        /// </summary>
        private SettingTool s;
        private Organisation organisation;
        private string username;
        private string password;
        private Color growerForeColor;
        private Color growerBackColor;
        /// <summary>
        /// The getter hands callers this same array reference. Changing an element in place alters
        /// the cached array but does not call SaveSetting, so only assigning a new array saves it.
        /// </summary>
        private string[] visibleRoles;
        private string defaultRole;
        private DateTime? lastSyncedAt;
        private string scalesSerialPort;
        private bool useDummyData;
        private string punnetReceiptPrinter;
        private int trayIssueCounter;
        private string trayLabelPrinter;
        private string trayLabelMargin;
        private bool drawMargin;
        private int workerTagCounter;
        private double punnetTagColumnGap;
        private int punnetTagColumnCount;
        private double punnetTagCaptionSize;

        public FieldAppLocalSettings(
            Dictionary<string, string> dic,
            IMessageStream mediator,
            ILoggerFacade logger)
        {
            this.s = new SettingTool(logger, mediator, dic, local: true);
            this.organisation = this.s.GetProto<Organisation>(nameof(Organisation));
            this.username = this.s.Get(nameof(Username));
            this.password = this.s.Get(nameof(Password));
            // Without a stored colour, the grower foreground falls back to white and the
            // background to red.
            this.growerForeColor = this.s.GetColor(nameof(GrowerForeColor), Color.White);
            this.growerBackColor = this.s.GetColor(nameof(GrowerBackColor), Color.Red);
            // Falls back to a three-element array split from the comma list: BISSU, TMCLK and
            // TMCLG.
            this.visibleRoles = this.s.GetStringArray(nameof(VisibleRoles))
                ?? "BISSU,TMCLK,TMCLG".Split(',');
            // nameof(this.DefaultRole) yields just DefaultRole, so the key matches the one the
            // setter uses.
            this.defaultRole = this.s.Get(nameof(this.DefaultRole));
            this.lastSyncedAt = this.s.GetDateTime(nameof(LastSyncedAt));
            this.scalesSerialPort = this.s.Get(nameof(ScalesSerialPort));
            this.useDummyData = this.s.GetBoolean(nameof(UseDummyData)) ?? false;
            this.punnetReceiptPrinter = this.s.Get(nameof(PunnetReceiptPrinter));
            this.trayIssueCounter = this.s.GetInt32(nameof(TrayIssueCounter)) ?? 0;
            this.trayLabelPrinter = this.s.Get(nameof(this.TrayLabelPrinter));
            // Kept as the raw comma-separated string. This class never splits or checks it, so
            // both the fallback and any saved value are held exactly as given.
            this.trayLabelMargin = this.s.Get(nameof(this.TrayLabelMargin))
                ?? "20,0,15,0";
            this.drawMargin = this.s.GetBoolean(nameof(this.DrawMargin)) ?? false;
            this.workerTagCounter = this.s.GetInt32(nameof(WorkerTagCounter)) ?? 0;
            // Fallbacks are a gap of 5, a single column and a caption size of 10. None of these
            // values is range-checked here or in the setters.
            this.punnetTagColumnGap = this.s.GetDouble(nameof(PunnetTagColumnGap)) ?? 5;
            this.punnetTagColumnCount = this.s.GetInt32(nameof(PunnetTagColumnCount)) ?? 1;
            this.punnetTagCaptionSize = this.s.GetDouble(nameof(PunnetTagCaptionSize)) ?? 10;
        }

        public Organisation Organisation
        {
            get => this.organisation;
            set
            {
                organisation = value;
                // Nothing is compared before saving, so assigning the same value again still
                // writes it.
                this.s.SaveSetting(nameof(Organisation), value);
            }
        }

        public string Username
        {
            get => this.username;
            set
            {
                username = value;
                this.s.SaveSetting(nameof(Username), value);
            }
        }

        public string Password
        {
            get => this.password;
            set
            {
                password = value;
                // Saved through the same SaveSetting call as every other string here, with no
                // transformation in this class.
                this.s.SaveSetting(nameof(Password), value);
            }
        }

        public Color GrowerForeColor
        {
            get => this.growerForeColor;
            set
            {
                growerForeColor = value;
                this.s.SaveSetting(nameof(GrowerForeColor), value);
            }
        }

        public Color GrowerBackColor
        {
            get => this.growerBackColor;
            set
            {
                growerBackColor = value;
                this.s.SaveSetting(nameof(GrowerBackColor), value);
            }
        }

        public string[] VisibleRoles
        {
            get => this.visibleRoles;
            set
            {
                visibleRoles = value;
                this.s.SaveSetting(nameof(VisibleRoles), value);
            }
        }

        public string DefaultRole
        {
            get => this.defaultRole;
            set
            {
                defaultRole = value;
                this.s.SaveSetting(nameof(DefaultRole), value);
            }
        }

        public DateTime? LastSyncedAt
        {
            get => this.lastSyncedAt;
            set
            {
                lastSyncedAt = value;
                // Boxed to object, so a null timestamp is passed as a null reference.
                this.s.SaveSetting(nameof(LastSyncedAt), (object)value);
            }
        }

        public string ScalesSerialPort
        {
            get => this.scalesSerialPort;
            set
            {
                scalesSerialPort = value;
                this.s.SaveSetting(nameof(ScalesSerialPort), value);
            }
        }

        public bool UseDummyData
        {
            get => this.useDummyData;
            set
            {
                useDummyData = value;
                this.s.SaveSetting(nameof(UseDummyData), value);
            }
        }

        public string PunnetReceiptPrinter
        {
            get => this.punnetReceiptPrinter;
            set
            {
                punnetReceiptPrinter = value;
                this.s.SaveSetting(nameof(PunnetReceiptPrinter), value);
            }
        }

        /// <summary>
        /// An increment such as TrayIssueCounter++ goes through this setter: starting from 0 it
        /// stores 1 and saves it, so each step is saved separately.
        /// </summary>
        public int TrayIssueCounter
        {
            get => this.trayIssueCounter;
            set
            {
                trayIssueCounter = value;
                this.s.SaveSetting(nameof(TrayIssueCounter), (object)value);
            }
        }

        public string TrayLabelPrinter
        {
            get => this.trayLabelPrinter;
            set
            {
                trayLabelPrinter = value;
                this.s.SaveSetting(nameof(TrayLabelPrinter), value);
            }
        }

        public string TrayLabelMargin
        {
            get => this.trayLabelMargin;
            set
            {
                trayLabelMargin = value;
                this.s.SaveSetting(nameof(TrayLabelMargin), value);
            }
        }

        public bool DrawMargin
        {
            get => this.drawMargin;
            set
            {
                drawMargin = value;
                this.s.SaveSetting(nameof(DrawMargin), value);
            }
        }

        /// <summary>
        /// Behaves like TrayIssueCounter: each assignment, including an increment, is saved at
        /// once, and the constructor starts it from the stored value or 0.
        /// </summary>
        public int WorkerTagCounter
        {
            get => this.workerTagCounter;
            set
            {
                workerTagCounter = value;
                this.s.SaveSetting(nameof(WorkerTagCounter), (object)value);
            }
        }

        public double PunnetTagColumnGap
        {
            get => this.punnetTagColumnGap;
            set
            {
                punnetTagColumnGap = value;
                this.s.SaveSetting(nameof(PunnetTagColumnGap), (object)value);
            }
        }

        public int PunnetTagColumnCount
        {
            get => this.punnetTagColumnCount;
            set
            {
                // A value of 0 or less is accepted and saved unchanged; this class applies no
                // lower bound.
                punnetTagColumnCount = value;
                this.s.SaveSetting(nameof(PunnetTagColumnCount), (object)value);
            }
        }

        public double PunnetTagCaptionSize
        {
            get => this.punnetTagCaptionSize;
            set
            {
                punnetTagCaptionSize = value;
                this.s.SaveSetting(nameof(PunnetTagCaptionSize), (object)value);
            }
        }
    }
}
