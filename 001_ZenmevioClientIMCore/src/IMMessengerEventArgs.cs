/*
 * Plain data carrier for a messenger event, exposing public fields for status, error code,
 * endpoints, group-message flags and URL, ID, message text, IVRID, expiry value and nickname.
 */
using System;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Net.Http;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.IMCore {
  public class IMMessengerEventArgs {
    public MessengerStatus Status;
    public Int32 ErrorCode;
    public string endpoints;
    public bool multiParty;
    public bool bIsPGGroupMsg;
    public String sPGGroupUrl;
    public Int32 ID;
    public String Message;
    public long IVRID;
    public Int32 nExpireValue;
    public String m_sNickName;
  }
}
