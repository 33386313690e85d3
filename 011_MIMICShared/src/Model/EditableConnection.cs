/*
 * Wraps a connection record so a bound editor can change it in place and roll the change back. One
 * constructor fills placeholder values. The other copies an existing record and turns SaveAuth on
 * when that record has a username. BeginEdit, CancelEdit and EndEdit share the inTxn flag and the
 * backupData copy: BeginEdit takes the copy once per edit, CancelEdit writes each copied field
 * back, and EndEdit drops the copy so the edits stay.
 */
using System.ComponentModel;
using Utilities;

namespace MIMICShared.Model
{
   public class EditableConnection : mim_connectionsConnection, IEditableObject
   {
      private EditableConnection data;
      private EditableConnection backupData;
      private bool inTxn;
      private bool isValidConnection;
      /// <summary>
      /// Starts a blank entry: host holds prompt text instead of a real address, the other strings
      /// are empty, and defaultSpecified is true while poolSpecified keeps its field default.
      /// </summary>
      public EditableConnection()
      {
         this.host = "Enter host";
         this.desc = string.Empty;
         this.@default = false;
         this.defaultSpecified = true;
         this.pool = false;
         this.username = string.Empty;
         this.Password = string.Empty;
         this.SaveAuth = false;
      }

      /// <summary>
      /// Copies the eight inherited values field by field. SaveAuth is not copied but inferred from
      /// the username: a source with username "ops" yields true, and an empty or null username
      /// leaves the field default of false.
      /// </summary>
      public EditableConnection(mim_connectionsConnection conn)
      {
         this.host = conn.host;
         this.pool = conn.pool;
         this.poolSpecified = conn.poolSpecified;
         this.@default = conn.@default;
         this.defaultSpecified = conn.defaultSpecified;
         this.desc = conn.desc;
         this.username = conn.username;
         this.Password = conn.Password;

         if (!string.IsNullOrEmpty(this.username))
         {
            this.SaveAuth = true;
         }
      }

      public bool IsDefault
      {
         get
         {
            return base.@default;
         }
         set
         {
            base.@default = value;
         }
      }

      /// <summary>
      /// The inherited fields the grid edits (host, desc and the others) are snapshotted into
      /// backupData here, so CancelEdit restores them.
      /// </summary>
      void IEditableObject.BeginEdit()
      {
         // A second BeginEdit before EndEdit or CancelEdit is ignored, so the snapshot keeps the
         // values from the first call.
         if (!inTxn)
         {
            this.backupData = new EditableConnection(this);
            // The copy constructor infers SaveAuth from the username, so the current value is
            // written over it. Without this, a row with a username and SaveAuth off would come
            // back with SaveAuth on after a cancel.
            this.backupData.SaveAuth = this.SaveAuth;
            inTxn = true;
         }
      }

      void IEditableObject.CancelEdit()
      {
         // Without a preceding BeginEdit there is no snapshot, and the call does nothing.
         if (inTxn)
         {
            this.data = this.backupData;
            this.host = this.backupData.host;
            this.pool = this.backupData.pool;
            this.poolSpecified = this.backupData.poolSpecified;
            this.@default = this.backupData.@default;
            this.defaultSpecified = this.backupData.defaultSpecified;
            this.desc = this.backupData.desc;
            this.username = this.backupData.username;
            this.Password = this.backupData.Password;
            this.SaveAuth = this.backupData.SaveAuth;
            inTxn = false;
         }
      }

      void IEditableObject.EndEdit()
      {
         if (inTxn)
         {
            // The edited values are kept. The snapshot is replaced by a blank instance and inTxn
            // is cleared, so the next BeginEdit takes a fresh copy.
            this.backupData = new EditableConnection();
            inTxn = false;
         }
      }

      /// <summary>
      /// A plain flag set by callers; the edit methods neither snapshot nor restore it, so
      /// CancelEdit leaves its current value.
      /// </summary>
      public bool IsValidConnection
      {
         get
         {
            return isValidConnection;
         }
         set
         {
            this.isValidConnection = value;
         }
      }

      private bool saveAuth;
      public bool SaveAuth
      {
         get
         {
            return saveAuth;
         }
         set
         {
            saveAuth = value;
         }
      }
   }
}
