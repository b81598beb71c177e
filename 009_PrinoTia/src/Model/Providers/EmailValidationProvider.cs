/*
 * Decides whether an address can be used, first with cheap text checks and then with a DNS MX
 * lookup on the domain; any lookup failure is logged and treated as invalid.
 */
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;

using PrinoTia.Model.Providers.Interfaces;

using DnsClient.Protocol;

using System;
using System.Linq;

namespace PrinoTia.Model.Providers
{
  public class EmailValidationProvider : IEmailValidationProvider
  {
    private ICytaLin _logger;
    public EmailValidationProvider(ICytaLin logger)
    {
      _logger = logger;
    }
    public bool IsEmailValid(string email)
    {
      if (string.IsNullOrWhiteSpace(email))
        return false;
      
      if (!email.Contains("@") || !email.Contains("."))
        return false;

      // Addresses of throwaway mail services don't register.
      if (InternetHelper.IsEmailSpam(email))
        return false;

      bool dotExists = false,
        ampExists = false;

      // Scans from the end and stops as soon as both a dot and an at sign have been seen.
      for (int i = email.Length - 1; i >= 0; i--)
      {
        if (!dotExists)
          dotExists = email[i].Equals('.');

        if (email[i] == '@')
          ampExists = true;

        if (dotExists && ampExists)
          break;
      }

      if (dotExists && ampExists)
      {
        try
        {
          string[] emailParts = email.Split('@');
          if (emailParts == null || emailParts.Length != 2)
            return false;


          var lookupClient = new DnsClient.LookupClient();
          // Blocks on the asynchronous query; the address is valid only if the domain after the at
          // sign has at least one MX record.
          var mxRecords = lookupClient.QueryAsync(emailParts[1], DnsClient.QueryType.MX).Result;

          var mxRecordEnumerable = mxRecords.Answers.MxRecords();
          if (mxRecordEnumerable != null && mxRecordEnumerable.Count() > 0)
          {
            return true;
          }
          return false;
        }
        catch (Exception ex)
        {
          _logger.Error("Something went wrong during DNS lookup:", ex);
          return false;
        }
      }

      return false;
    }
  }
}
