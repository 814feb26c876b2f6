/*
 * Holds one payment record of four strings. The dictionary constructor copies only the keys that
 * are present, so an absent key leaves its property null. A present value that is neither a string
 * nor null makes the cast throw.
 */
using System.Collections.Generic;

public class FBPayment 
{
    public FBPayment () {
    }

    public FBPayment (Dictionary<string, object> dict)
    {
        if (dict.ContainsKey("RequestID")) {
            RequestID = (string)dict["RequestID"];
        }
        
        if (dict.ContainsKey("FBUserID")) {
            FBUserID = (string)dict["FBUserID"];
        }
        
        if (dict.ContainsKey("ProductID")) {
            ProductID = (string)dict["ProductID"];
        }
        
        if (dict.ContainsKey("Status")) {
            Status = (string)dict["Status"];
        }
    }

    public string RequestID { get; set; }

    public string FBUserID { get; set; }

    public string ProductID { get; set; }

    public string Status { get; set;}
}
