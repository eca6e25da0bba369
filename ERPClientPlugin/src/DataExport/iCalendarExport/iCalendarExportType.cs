/*
 * Registers an export type that turns ERP entities into iCalendar appointment files, and
 * implements the exporter that writes them. Create returns a definition that lists the seven
 * mappable fields and names iCalendarExporter as the exporter class. DoExport rejects selections
 * larger than MAXNUMOFFILES. For each entity it then picks a temp file name not yet in use and
 * fills a fresh SchedulerStorage with one appointment through Model_To_SchedulerStorage. It writes
 * that storage as .ics, opens the file with the system handler and registers it for deletion. Any
 * exception, including a missing start or subject, ends the export and returns the exception's
 * message.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using System.Linq;
using DevExpress.XtraScheduler;
using MelnoTec.Common;
using System.Diagnostics;
using DevExpress.XtraScheduler.iCalendar;
using System;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.iCalendarExport
{
    class iCalendarExportType
    {
        #region Constants
        /// <summary>
        /// Max. Number of generated files (and thus temp files)
        /// </summary>
        public const int MAXNUMOFFILES = 50;
        /// <summary>
        /// Name of the Export Type
        /// </summary>
        public const string EXPORT_TYPE_NAME = "ics";
        /// <summary>
        /// Unique ID of the Export Type
        /// </summary>
        public const string EXPORT_TYPE_ID = "b79f5ead-df1e-471b-95e2-51c4c3877c5b";
        
        /// <summary>
        /// Field keys shared by the field definitions in m_fields and by the value lookups in
        /// Model_To_SchedulerStorage.
        /// </summary>
        public const string DESCRIPTION = "description";
        public const string DTEND = "dtend";
        public const string DTSTART = "dtstart";
        public const string SUBJECT= "subject";
        public const string LOCATION="location";
        public const string ALLDAY = "allday";
        public const string REMINDER = "reminder";

        #endregion Constants

        /// <summary>
        /// Static array shared by every definition Create returns. Only SUBJECT and DTSTART are
        /// mandatory, matching the two checks that throw in Model_To_SchedulerStorage. Every field
        /// may be filled from an expression, a reference or a system field.
        /// </summary>
        static readonly ExportField[] m_fields = new[]
        {
            new ExportField()
            {
                Name = SUBJECT,
                DisplayName = tr._("Subject"),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = DTSTART,
                DisplayName = tr._("Date start"),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeDateTime,
            },
            new ExportField()
            {
                Name = DTEND,
                DisplayName = tr._("Date end"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeDateTime,
            },
            new ExportField()
            {
                Name = LOCATION,
                DisplayName = tr._("Location"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = DESCRIPTION,
                DisplayName = tr._("Description"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = ALLDAY,
                DisplayName = tr._("All day"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeLogical,
            },
            new ExportField()
            {
                Name = REMINDER,
                DisplayName = tr._("Reminder"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeDateTime,
            },
        };

        /// <summary>
        /// Creates type instance
        /// </summary>
        /// <returns></returns>
        public static ExportTypeDefinition Create( )
        {
            // Each call builds a new definition object, but all of them point to the same static
            // field array.
            return new ExportTypeDefinition()
            {
                DisplayName = tr._("File with appointment"),
                InternalName = EXPORT_TYPE_NAME,
                Version = 1,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = m_fields,
                ExporterType = typeof( iCalendarExporter ),
                FieldLabel = tr._("Fields On appointment"),
                ActionName = "Generate appointment file",
                IconName = "CalendarExport.png"
            };
        }
    }

    /// <summary>
    /// iCalendar Exporter for the iCalendar Export Type
    /// </summary>
    class iCalendarExporter : BaseExporter
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public iCalendarExporter( ) { }
        #endregion // Constructor


        protected override string ExportedAtField
        {
            get
            {
                return null; // we wun't set exported at.
            }
        }
        /// <summary>
        /// save the entity only if the export configuration has a post operation
        /// </summary>
        public override bool ShouldSave
        {
            get
            {
                // A missing Action or ExportConfig counts as having no post operation, so nothing
                // is saved.
                return Action?.ExportConfig?.HasPostOperation ?? false;
            }
        }


        /// <summary>
        /// Exports Entities to iCalendar
        /// </summary>
        /// <param name="editModel"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool DoExport( EntityEditModel editModel, out string message )
        {
            message = string.Empty;
            // first, export the entities
            try
            {
                // Check for too many selected elements
                int maxElements = iCalendarExportType.MAXNUMOFFILES; // a temp file is generated for each entity, so the number is limited to not spam the temp folder.
                // The limit is inclusive: 50 selected entities are exported, while 51 return false
                // before any file is written.
                if( ExportEntities.Count( ) > maxElements )
                {
                    message = tr.P_( "Only up to {0} entity can be exported but currently more are selected for exporting", "Only up to {0} entities can be exported but currently more are selected for exporting", maxElements, maxElements );
                    return false;
                }

                WindowStatus.WaitMessage = tr._( "Generate iCalendar file" );

                // generate temp filename
                var tempPath = Path.GetTempPath( );
                // iterationid is not reset between entities. After appointment.ics is written it
                // exists, so the next entity moves on to appointment1.ics, then appointment2.ics,
                // and so on.
                int iterationid = 0;
                var filename = Path.Combine( tempPath, "appointment.ics" );

                //Select each Entiy to be exported as appointment. 
                foreach( var entity in ExportEntities )
                {
                    while( File.Exists( filename ) )
                    {
                        iterationid++;
                        filename = Path.Combine( tempPath, string.Format(  "appointment{0}.ics", iterationid ) ) ;
                    }

                    // A new storage per entity means each file holds exactly one appointment. The
                    // storage is disposed before the file is opened.
                    using( SchedulerStorage storage = new SchedulerStorage( ) )
                    {
                        Model_To_SchedulerStorage( storage, entity );
                        storage.ExportToICalendar( filename );
                    }

                    // This runs once per entity, so selecting several entities opens several files
                    // one after another.
                    Process.Start( filename ); // Opens system's default calendar .ics file handler

                    // register as temp file to be deleted when app closes
                    Helper.MelveVo.AddTempFile( filename );
                }
            } // close try
            catch( Exception ex )
            {
                // Files written for entities before the failing one stay written, opened and
                // registered. Only the false return and the message report the failure.
                Logging.WriteException( ex );
                message = ex.Message;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds Enity's data to a single appointment.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="entity">the entity to be exported as appointment</param>
        private void Model_To_SchedulerStorage( SchedulerStorage storage, ERPExportEntity entity )
        {
            ////// required fields
            var value = ExportHelper.GetValue<DateTime?>( entity, iCalendarExportType.DTSTART );
            // Both required values are read before either is checked, so a missing start is
            // reported first even when the subject is also empty.
            var description = ExportHelper.GetStringValue( entity, iCalendarExportType.SUBJECT, false );
            if( !value.HasValue )
                throw new Exception( tr._( "Date start is empty" ) );
            if( string.IsNullOrEmpty( description ) )
                throw new Exception( tr._( "Subject is empty" ) );
            // The appointment is added to the collection only at the end, after every check. A
            // validation that throws therefore leaves the storage without it, and the caller
            // writes no file.
            AppointmentBaseCollection evts = storage.Appointments;
            Appointment apt = storage.CreateAppointment( AppointmentType.Normal );
            apt.Start = value.Value;
            apt.Subject = description;
            var startdate = ExportHelper.GetValue<DateTime?>( entity, iCalendarExportType.DTEND );
            // Without an end value, End keeps whatever the newly created appointment already
            // holds.
            if( startdate.HasValue )
                apt.End = startdate.Value;

            /////////// optional fields
            var location = ExportHelper.GetStringValue( entity, iCalendarExportType.LOCATION, false );
            // Empty strings count as absent for the optional text fields, so the appointment keeps
            // its default values.
            if( !string.IsNullOrEmpty( location ) )
                apt.Location = location;
            var additionaldescription = ExportHelper.GetStringValue( entity, iCalendarExportType.DESCRIPTION, false );
            if( !string.IsNullOrEmpty( additionaldescription ) )
                apt.Description = additionaldescription;
            var allday = ExportHelper.GetValue<bool?>( entity, iCalendarExportType.ALLDAY );
            // AllDay is changed only when the field yields a value; null leaves the default.
            if( allday.HasValue )
                apt.AllDay = allday.Value;
            var reminddate = ExportHelper.GetValue<DateTime?>( entity, iCalendarExportType.REMINDER );
            if( reminddate.HasValue )
            {
                // The reminder lead time is start minus reminder date. A start of 10:00 with a
                // reminder at 09:45 gives 15 minutes. A reminder at 10:30 gives minus 30 minutes
                // and throws, while one equal to the start gives zero and is accepted.
                var reminder = value.Value - reminddate.Value;
                if( reminder.CompareTo( new TimeSpan( 0 ) ) < 0 )
                    throw new Exception( tr._( "Reminder date must be positive difference to start date" ) );
                apt.HasReminder = true;
                apt.Reminder.TimeBeforeStart = reminder;
            }

            evts.Add( apt );
        }
    }
}
