using System;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Journalaktionen
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    public enum JournalAction :int
    {
        /// <summary>
        /// Heartbeat-Event
        /// </summary>
        Heartbeat = -1,

        /// <summary>
        /// Counter state
        /// </summary>
        CounterState = -2,

        /// <summary>
        /// Unbekannte Aktion
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Login durchgeführt
        /// </summary>
        LogIn = 1,

        /// <summary>
        /// Objekt wurde erstellt
        /// </summary>
        Create = 2,

        /// <summary>
        /// Datei oder Verzeichnis wurde geöffnet
        /// </summary>
        Open = 3,

        /// <summary>
        /// Datei wurde gespeichert
        /// </summary>
        Modify = 4,

        /// <summary>
        /// Neue Dateiversion wurde angelegt
        /// </summary>
        Version = 5,

        /// <summary>
        /// Datei wurde verschoben
        /// </summary>
        Move = 6,

        /// <summary>
        /// Datei wurde kopiert
        /// </summary>
        Copy = 7,

        /// <summary>
        /// Datei wurde umbenannt
        /// </summary>
        Rename = 8,

        /// <summary>
        /// Datei wurde archiviert
        /// </summary>
        Archive = 9,

        /// <summary>
        /// Datei wurde gelöscht
        /// </summary>
        Delete = 10,

        /// <summary>
        /// Dateiversion wurde neu geladen
        /// </summary>
        RevertToVersion = 11,

        /// <summary>
        /// Datei-Metadaten wurden geändert
        /// </summary>
        ChangeMetadata = 12,

        /// <summary>
        /// Repository-einstellung geändert
        /// </summary>
        ChangeFolderRules = 13,

        /// <summary>
        /// Server-Einstellung geändert
        /// </summary>
        ChangeServerRules = 14,

        /// <summary>
        /// Server wurde gestartet
        /// </summary>
        ServerStart = 15,

        /// <summary>
        /// Server wurde beendet
        /// </summary>
        ServerShutown = 16,

        /// <summary>
        /// Eine neue Metadaten-Property wurde hinzugefügt
        /// </summary>
        AddField = 17,

        /// <summary>
        /// Eine Metadaten-Property wurde entfernt
        /// </summary>
        RemoveField = 18,

        /// <summary>
        /// Eine Metadaten-Property wurde geändert
        /// </summary>
        ModifyField = 19,

        /// <summary>
        /// Ein neuer Nutzer wurde angelegt
        /// </summary>
        CreateUser = 20,
        
        /// <summary>
        /// Eine Nutzer wurde geändert
        /// </summary>
        ModifyUser = 21,

        /// <summary>
        /// Eine Nutzer wurde gelöscht
        /// </summary>
        DeleteUser = 22,

        /// <summary>
        /// Eine neue Nutzergruppe wurde angelegt
        /// </summary>
        CreateGroup = 23,
        
        /// <summary>
        /// Eine Nutzergruppe wurde geändert
        /// </summary>
        ModifyGroup = 24,

        /// <summary>
        /// Eine Nutzergruppe wurde gelöscht
        /// </summary>
        DeleteGroup = 25,

        /// <summary>
        /// Passwortpolicy wurde angelegt
        /// </summary>
        CreatePasswordPolicy = 26,
        
        /// <summary>
        /// Passwortpolicy wurde geändert
        /// </summary>
        ModifyPasswordPolicy = 27,

        /// <summary>
        /// Passwortpolicy wurde gelöscht
        /// </summary>
        DeletePasswordPolicy = 28,

        /// <summary>
        /// Ein Benutzer wurde entsperrt
        /// </summary>
        UnlockUser = 29,

        /// <summary>
        /// Eine mehrere Files wurden zum Modifizieren geöffnet
        /// </summary>
        OpenMulti = 30,

        /// <summary>
        /// OCR wurde angefordert
        /// </summary>
        OCRRequest = 31,

        /// <summary>
        /// Eine Importvorgang für ein existierendes Repository wurde ausgeführt
        /// </summary>
        ImportRepository = 32,

        /// <summary>
        /// Ein Benutzer wurde impersoniert
        /// </summary>
        Impersonate = 33,

        /// <summary>
        /// Ein Impersonalisierungstoken wurde erstellt
        /// </summary>
        CreateImpersonalisationToken = 34,

        /// <summary>
        /// Ein Objekt wurde endgültig vernichtet
        /// </summary>
        Destroy = 35,

        /// <summary>
        /// Second Factor muss neu eingerichtet werden
        /// </summary>
        Reset2fa = 36,

        /// <summary>
        /// Second Factor wurde eingerichtet
        /// </summary>
        Init2fa = 37
    }


    /// <summary>
    /// Parameter eines Aktionsereignisses
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    public enum JournalParameterName
    {
        /// <summary>
        /// Unbekannter Parameter
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Der Pfad des Objektes vor der Aktion (Move und Rename)
        /// </summary>
        OldPath = 1,

        /// <summary>
        /// Der Name des Objektes vor der Aktion (Move und Rename)
        /// </summary>
        OldName = 2,

        /// <summary>
        /// Das LogindResult (Login)
        /// </summary>
        LoginResult = 3,

        /// <summary>
        /// Der Zeitstempel, an dem ein locker-Lock erstellt wurde
        /// </summary>
        Created = 4,

        /// <summary>
        /// Der Archivierungsstatus eines Objektes
        /// </summary>
        Archived = 5,

        /// <summary>
        /// die Zeit, bei der ein verbindlicher Lock abläuft
        /// </summary>
        ExpirationDate = 6,

        /// <summary>
        /// TRE: Aktuelle Version eines Files
        /// </summary>
        Version = 7,

        /// <summary>
        /// TRE: Zustand des Files
        /// </summary>
        State = 8,

        /// <summary>
        /// PAC: Repository name
        /// </summary>
        RepositoryName = 9,

        /// <summary>
        /// PAC: Repository id
        /// </summary>
        ReporitoryId = 10,

        /// <summary>
        /// PAC: Destroy comment
        /// </summary>
        DestroyComment = 11,

        /// <summary>
        /// PAC: Imported
        /// </summary>
        Imported = 12
    }
}
