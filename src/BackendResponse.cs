using System;
using System.Collections.Generic;
using ElmeNex.Engine.Network;
using UnityEngine;

public class BackendResponse
{
    public BackendResponse(object error, object success)
    {
        Error = null;
        Success = null;

        // Each side is wrapped only when present, so both or neither may be set and callers must
        // null-check.
        if (error != null)
            Error = new BackendErrorResponse(error);
        if (success != null)
            Success = new BackendSuccessResponse(success);
    }

    public BackendErrorResponse Error { get; private set; }
    public BackendSuccessResponse Success { get; private set; }

    public class BackendErrorResponse
    {
        public BackendErrorResponse(object data)
        {
            Code = -1;
            Name = null;
            Desc = null;

            // A plain string carries no code, so it fills both Name and Desc while Code stays -1.
            if (data is string)
            {
                Code = -1;
                Name = data as string;
                Desc = data as string;
            }
            else
            {
                // Any non-string input must be this dictionary type, or dict is null and
                // ContainsKey throws.
                Dictionary<string, object> dict = data as Dictionary<string, object>;
                if (dict.ContainsKey("code"))
                    Code = (int) (long) dict["code"];
                if (dict.ContainsKey("name"))
                    Name = (string) dict["name"];
                if (dict.ContainsKey("desc"))
                    Desc = (string) dict["desc"];
            }
        }

        public BackendErrorResponse(int code, string name, string desc)
        {
            Code = code;
            Name = name;
            Desc = desc;
        }

        public int Code { get; private set; }
        public string Name { get; private set; }
        public string Desc { get; private set; }
    }

    public class BackendSuccessResponse
    {
        public BackendSuccessResponse(object data)
        {
            // At most one of these is non-null; any other input type leaves all three null.
            Dict = data as Dictionary<string, object>;
            List = data as List<object>;
            String = data as string;
        }

        public Dictionary<string, object> Dict { get; private set; }

        public List<object> List { get; private set; }

        public string String { get; private set; }
    }
}
