/*
 * Holds the local user and the list of program registrations, adds entries by app identity and
 * version, and compares two instances by content regardless of list order.
 */
using PrinoTia.Helper;
using PrinoTia.Model.Models;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoTia.Model.Registration.Local.Models
{
  public class LocalRegistrationData
  {
    public User User { get; set; }

    public List<ProgramRegistration> ProgramRegistrations { get; set; }

    public LocalRegistrationData()
    {
      ProgramRegistrations = new List<ProgramRegistration>();
    }

    public void Add(ProgramRegistration registration)
    {
      Guard.ThrowIfNull(registration, "registration");
      var status = false;

      for (int i = 0; i < ProgramRegistrations.Count; i++)
      {
        // An entry matches on both AppId and AppName; the name comparison is ordinal and
        // case-sensitive.
        if (ProgramRegistrations[i].ProgramInformation.AppId == registration.ProgramInformation.AppId && string.Equals(ProgramRegistrations[i].ProgramInformation.AppName, registration.ProgramInformation.AppName))
        {
          //if the version in the list is higher than the version to upgrade to, do not write anything
          status = true;
          // An equal version also replaces the entry: a stored 2.0 with an incoming 2.1 is
          // replaced, while a stored 3.0 with an incoming 2.1 leaves the list untouched.
          if (ProgramRegistrations[i].ProgramInformation.Version <= registration.ProgramInformation.Version)
          {
            ProgramRegistrations[i] = registration;

            //if an update happens the activation status is reseted
            ProgramRegistrations[i].IsActivated = false;
          }
        }
      }

      if (!status)
      {
        //if the program is not registred already, it get registred, but will still need acticaton
        registration.IsActivated = false;
        ProgramRegistrations.Add(registration);
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is LocalRegistrationData == false)
      {
        return false;
      }

      var registrations = obj as LocalRegistrationData;

      bool programRegistrationsEquals = false,
        userEquals = false;

      // A null list equals only another null list, so a null list and an empty list differ.
      if (ProgramRegistrations != null && registrations.ProgramRegistrations != null)
      {
        // Order-independent: the counts must match and every entry must be found in the other list
        // by ProgramRegistration equality.
        programRegistrationsEquals = ProgramRegistrations.Count == registrations.ProgramRegistrations.Count && ProgramRegistrations.All(k => registrations.ProgramRegistrations.Contains(k));
      }
      else if (ProgramRegistrations == null && registrations.ProgramRegistrations == null)
      {
        programRegistrationsEquals = true;
      }

      userEquals = Object.Equals(this.User, registrations.User);
      return programRegistrationsEquals && userEquals;
    }

    public override int GetHashCode()
    {
      // No user and an empty or null list give 13; XOR over the distinct entries keeps the hash
      // independent of order, in line with Equals.
      int hash = 13;
      if (User != null)
        hash = (hash * 7) + User.GetHashCode();

      if (ProgramRegistrations != null && ProgramRegistrations.Count > 0)
      {
        hash = (hash * 7) + ProgramRegistrations.Distinct().Aggregate(0, (h, r) => h ^ (r == null ? 0 : r.GetHashCode()));
      }

      return hash;
    }
  }
}
