/*
 * Presents credential objects from two sources behind the shared CredentialBase members.
 * CredObjectAdapter wraps a DMS credential and reads its properties from it; CredObjectMapper
 * builds a new BAF credential from one, field by field. CredentialObjectAdapter wraps a BAF
 * credential. Both adapters hand callers a BAF credential through CreateCredential and share the
 * same test for the everybody group.
 */
using System;
using System.Text;

using MelnoTec.BAF.Connection;

using BAFCredObject = MelnoTec.BAF.Connection.BAFCredObject;
using BAFCredObjectType = MelnoTec.BAF.Connection.CredObjectType;
using DMSCredObject = MelnoTec.DMS.App.Connect.CredObject;
using DMSCredObjectType = MelnoTec.DMS.App.Connect.CredObjectType;
using APICredObjectType = MelnoTec.DMS.ClientPlugin.API.Credentials.CredentialObjectType;

sealed class CredObjectAdapter : CredentialBase {
    /// <summary>
    /// The wrapped DMS credential, which both the getters and the Name setter use directly.
    /// </summary>
    DMSCredObject cred;

    public CredObjectAdapter( DMSCredObject c ) {
        this.cred = c;
    }

    /// <summary>
    /// Each call builds a new BAF object from the wrapped credential's values at that moment, so a
    /// name set earlier through Name shows up in it.
    /// </summary>
    public override BAFCredObject CreateCredential() {
        return this.cred.ToBafCredObject();
    }

    public override string Id {
        get {
            return this.cred.Id;
        }
    }

    public override APICredObjectType Type {
        get {
            // Only Group, SpecialGroup and Task are matched by name; DMS User and any other value
            // reach the default branch and become User.
            switch ( this.cred.Type ) {
                case DMSCredObjectType.Group:
                    return APICredObjectType.Group;
                case DMSCredObjectType.SpecialGroup:
                    return APICredObjectType.SpecialGroup;
                case DMSCredObjectType.Task:
                    return APICredObjectType.Task;
                default:
                    return APICredObjectType.User;
            }
        }
    }

    public override string Name {
        get {
            return this.cred.Name;
        }
        set {
            this.cred.Name = value;
        }
    }

    public override string DescriptionString {
        get {
            return this.cred.Description;
        }
    }

    public override string Login {
        get {
            return this.cred.Login;
        }
    }

    public override string SourceName {
        get {
            return this.cred.SourceName;
        }
    }

    public override string SourceDisplayName {
        get {
            return this.cred.SourceDisplayName;
        }
    }

    public override bool IsEverybody {
        get {
            // Both conditions must hold: a SpecialGroup whose name differs from the resolved
            // string, compared ignoring case, is not treated as everybody.
            return this.cred.Type == DMSCredObjectType.SpecialGroup
                && String.Equals( this.cred.Name, StringResolver.GetString( -1710207352 ), StringComparison.OrdinalIgnoreCase );
        }
    }
}

static class CredObjectMapper {
    /// <summary>
    /// Type is the only field converted; the other six are assigned as they are.
    /// </summary>
    public static BAFCredObject ToBafCredObject( this DMSCredObject o ) {
        return new BAFCredObject {
            Id                  = o.Id,
            Type                = ToBafCredObjectType( o.Type ),
            Name                = o.Name,
            Description         = o.Description,
            Login               = o.Login,
            SourceName          = o.SourceName,
            SourceDisplayName   = o.SourceDisplayName,
        };
    }

    public static BAFCredObjectType ToBafCredObjectType( this DMSCredObjectType t ) {
        switch ( t ) {
            case DMSCredObjectType.User:
                return BAFCredObjectType.User;
            case DMSCredObjectType.Group:
                return BAFCredObjectType.Group;
            case DMSCredObjectType.SpecialGroup:
                return BAFCredObjectType.SpecialGroup;
            case DMSCredObjectType.Task:
                return BAFCredObjectType.Task;
            // This branch turns any DMS value that is not one of the four named cases into User,
            // the same result as the explicit User case, so the method always returns one of these
            // four BAF types.
            default:
                return BAFCredObjectType.User;
        }
    }
}

/// <summary>
/// Wraps one credential object of the BAF server's permission rules and reads every property
/// straight from it.
/// </summary>
sealed class CredentialObjectAdapter : CredentialBase {
    BAFCredObject obj;

    public CredentialObjectAdapter( BAFCredObject o ) {
        this.obj = o;
    }

    /// <summary>
    /// Returns the result of Clone on the wrapped object instead of the wrapped object itself.
    /// </summary>
    public override BAFCredObject CreateCredential() {
        return this.obj.Clone();
    }

    public override string Id => this.obj.Id;

    // The API's type values are the server's (Unknown, User, Group, VirtualGroup, Custom, ...).
    public override APICredObjectType Type => (APICredObjectType)this.obj.Type;

    public override string Name {
        get => this.obj.Name;
        set => this.obj.Name = value;
    }

    public override string DescriptionString => this.obj.Description;

    public override string Login => this.obj.Login;

    public override string SourceName => this.obj.SourceName;

    public override string SourceDisplayName => this.obj.SourceDisplayName;

    /// <summary>
    /// This is the same everybody test as in CredObjectAdapter, but it is applied to the
    /// server-side type and name.
    /// </summary>
    public override bool IsEverybody => this.obj.Type == BAFCredObjectType.SpecialGroup
        && String.Equals( this.obj.Name, StringResolver.GetString( -1710207352 ), StringComparison.OrdinalIgnoreCase );
}
