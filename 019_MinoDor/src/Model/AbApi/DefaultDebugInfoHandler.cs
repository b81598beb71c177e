/*
 * Handles an API event whose payload is a flat JSON object. Prepare converts the payload into a
 * string-to-string dictionary, Validate accepts every payload, and ExecuteInternal writes each key
 * and value to the console between a header line and a footer line.
 */
using AbApi.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MinoDor.Model.AbApi
{
    public class DefaultDebugInfoHandler : AbApiEventHandler
    {
        Dictionary<string, string> _debugData;

        public override void Prepare()
        {
            JObject json = Data.Data;
            _debugData = json.ToObject<Dictionary<string, string>>();
        }

        public override bool Validate()
        {
            return true;
        }

        public override void ExecuteInternal()
        {
            Console.WriteLine("--- API DEBUG INFORMATION ---");

            // Loops over the dictionary that Prepare fills, so Prepare must run before this
            // method.
            foreach (var entry in _debugData)
            {
                Console.WriteLine($"{entry.Key} : {entry.Value}");
            }

            Console.WriteLine("--- END OF API DEBUG INFORMATION ---");
        }
    }
}
