/*
 * Turns a DATEV process status into an Id plus a Transferstatus value, then produces a numbered
 * German text for that value through the ITranslationHelper passed to GetMessage.
 */
using MelnoTec.DATEVconnect.DatevDataTypes;

namespace MelnoTec.DATEVconnect.TypeWrapper
{
    public class ProcessStatusWrapper
    {
        public string Id { get; set; }
        public Transferstatus Status { get; set; }
        /// <summary>
        /// Codes -1 to 6 map one-to-one. Any other code matches no case and leaves Status at the
        /// enum default 0, NotFinalized, so a code of 7 reads as NotFinalized rather than Unknown.
        /// A null processStatus throws before Id is set.
        /// </summary>
        public ProcessStatusWrapper(DatevProcessStatus processStatus)
        {
            Id = processStatus.Id;
            switch (processStatus.Status) {
                case -1: Status = Transferstatus.Unknown; 
                    break;
                case 0: Status = Transferstatus.NotFinalized;
                    break;
                case 1: Status = Transferstatus.InProgress;
                    break;
                case 2: Status = Transferstatus.Successfully;
                    break;
                case 3: Status = Transferstatus.NotProcessed;
                    break;
                case 4: Status = Transferstatus.PartlyProcessed;
                    break;
                case 5: Status = Transferstatus.CancelledSuccessfully;
                    break;
                case 6: Status = Transferstatus.CouldNotCancel;
                    break;
            }
        }

        /// <summary>
        /// Each text begins with the numeric code it belongs to. PartiallyCancelled shares
        /// PartlyProcessed's value and so gets the code 4 text. The empty-string default, returned
        /// without calling tr, is reached only when Status was set to a value outside -1 to 6.
        /// </summary>
        public string GetMessage(ITranslationHelper tr)
        {
            switch (Status)
            {
                case Transferstatus.Unknown: return tr._("-1: Es wurde ein unbekannter Statuscode empfangen.");
                case Transferstatus.NotFinalized: return tr._("0: Die Datenübertragung ist noch offen und nicht abgeschlossen.");
                case Transferstatus.InProgress: return tr._("1: Die Datenübertragung wurde gestartet und läuft noch.");
                case Transferstatus.Successfully: return tr._("2: Die Datenübertragung wurde erfolgreich abgeschlossen.");
                case Transferstatus.NotProcessed: return tr._("3: Die Datenübertragung konnte nicht abgeschlossen werden. Kritische Fehler sind aufgetreten die überprüft werden müssen.");
                case Transferstatus.PartlyProcessed: return tr._("4: Die Datenübertragen wurde nur teilweise bearbeitet. Fehler sind aufgetreten die überprüft werden müssen.");
                case Transferstatus.CancelledSuccessfully : return tr._("5: Die Datenübertragung wurde erfolgreich abgebrochen in Belege online");
                case Transferstatus.CouldNotCancel : return tr._("6: Die Datenübertragung wurde nicht abgebrochen in Belege online, da die Voraussetzungen nicht erfüllt wurden.");
                default: return "";
            }
        }
    }
}
