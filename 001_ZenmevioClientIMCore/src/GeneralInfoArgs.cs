/*
 * Mutable result holder, not derived from EventArgs, pairing an HTTP status code with several type
 * fields, a values string and a tag.
 */
using System;
using System.Net;
using Zenmevio.Client.Mobile.Utility;


public class GeneralInfoArgs
{
    public HttpStatusCode Status;
    public GeneralGetInfoType Type;
    public svc_code_value Svc_type;
    public Size_value_type Size_type;
    public string values;
    public string tag;
    public GeneralInfoArgs()
    {
    }
}
