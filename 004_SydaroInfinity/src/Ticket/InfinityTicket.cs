using System;

namespace Sydaro.Infinity.Ticket {

// Contains information about a event submission and file necessary for processing
//
// This is the core class that flows through the workflow engine. It is intended to be a portable,
// serializable container that can flow between processor activities, whether in the same process story
// or remote. All processor activities either create or consume tickets.
//
// Insights are additional pieces of data that flow with a ticket. They are associated with a
// particular Activity that can consume any Insight of interest. They are not serialized or sent
// remote, so do not store data in insights that will be necessary downstream for remote processors.
//
// For data that persists to remote downstream processors, the ticket has some built-in fields, and
// it also has Attributes that can be set as any name:value pair. Data stored in Attributes will
// flow with a ticket.

[System.Serializable]
public class InfinityTicket : ICloneable
{
  // Current major version of InfinityTickets. Existing processor activities and(or) remote processors expecting a certain ticket version
  // that are unexpectedly presented with a newer InfinityTicket version containing incompatible fields may fail unexpectedly.
  // You can use this constant value in your activities' Version() functions to determine whether the version is compatible.
  // You should only communicate with processors that reference the matching DLL type and have the same major version.
  public const int CurrentVersion = 2;

  public Guid UniqueId;         // Ticket's unique ID (guaranteed unique from when the ticket was created to the present moment)
  public int Version;           // Ticket's Version
  public string ClassType;      // String denoting the event type
  public string ClassId;        // String denoting the event specific Id for future collection
  private int m_cause;          // Indicates reason for an event submission (EG: OnAccess, DriveNewFile, ...)
  private int m_status;         // Indicates PROCESSING, QUARANTINED or CLEAN
  private string m_message;      // Arbitrary logging message


  /// <summary>
  /// A new ticket starts with status 2 and an empty message rather than null, so getMessage never
  /// returns null unless setMessage is given null; cause starts at 0.
  /// </summary>
  public InfinityTicket() {
    m_status = 2;
    m_message = "";
  }
  //! Copy constructor
  public InfinityTicket(InfinityTicket ticket) : this() {
    // The copy keeps the same UniqueId, so a clone and its source are indistinguishable by ID.
    UniqueId = ticket.UniqueId;
    Version = ticket.Version;
    ClassType = ticket.ClassType;
    ClassId = ticket.ClassId;
    setCause(ticket.getCause());
    setStatus(ticket.getStatus());
    setMessage(ticket.getMessage());
  }

  //! Returns copy of ticket
  public virtual object Clone() { return new InfinityTicket(this); }
  

  public int getStatus() {return m_status;}
  public int getCause() {return m_cause;}
  public string getMessage() {return m_message;}

  public void setStatus(int status) {m_status = status;}
  public void setCause(int cause) {m_cause = cause;}
  public void setMessage(string message) {m_message = message;}
}

// This ticket type allows submission of a file and metadata
[System.Serializable]
public class InfinityFileTicket : InfinityTicket {

  public SubmissionFile File;   // Info about the submitted file

  /// <summary>
  /// A new file ticket has a null File until the caller assigns one.
  /// </summary>
  public InfinityFileTicket() {}

  //! Copy constructor
  public InfinityFileTicket(InfinityTicket ticket) : base(ticket) {}
  public InfinityFileTicket(InfinityFileTicket ticket) : base(ticket) {
    // The file info is cloned, not shared, so edits to one ticket's File do not reach the copy; a
    // null File stays null.
    File = ticket.File != null ? (SubmissionFile)ticket.File.Clone() : null;
  }

  //! Returns copy of ticket
  public override object Clone() { return new InfinityFileTicket(this); }
}

//! Represents basic file information 
[System.Serializable]
public class SubmissionFile : ICloneable {
  /// <summary>
  /// Defaults to null, so a file with no hash set is distinguishable from one with an empty hash.
  /// </summary>
  public string SHA256Hash = null;    // Sha256 hash of file

  public SubmissionFile() {}
  public SubmissionFile(string sha256Hash) { SHA256Hash = sha256Hash; }

  //! Returns copy of file information
  public virtual object Clone() { return MemberwiseClone(); }
}

}
