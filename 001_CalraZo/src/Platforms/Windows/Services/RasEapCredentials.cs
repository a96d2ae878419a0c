/*
 * Turns an EAP connection configuration XML and a username/password pair into EAPHost binary
 * blobs, then stores the credential blob on a named RAS entry for the calling user. SetEapUserData
 * runs the whole sequence. It loads each XML string into an MSXML 6.0 DOM document through COM
 * late binding and gets an IXMLDOMNode pointer for it from GetXmlDomNodePointer. Each pointer then
 * goes to the eappcfg.dll converters. The config blob has to be built first, because the
 * credential conversion takes it as input. One finally block frees the native blobs, error records
 * and node references that were assigned, whether or not a step throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace CalraZo.Platforms.Windows.Services;

/// <summary>
/// Persists EAP-MSCHAPv2 credentials into the current user's RAS profile via
/// eappcfg.dll + rasapi32.dll.
/// </summary>
internal static class RasEapCredentials
{
    /// <summary>
    /// A nonzero return means failure, and ppEapError may then hold an error record that needs
    /// EapHostPeerFreeErrorMemory rather than EapHostPeerFreeMemory.
    /// </summary>
    [DllImport("eappcfg.dll", CallingConvention = CallingConvention.Winapi)]
    private static extern uint EapHostPeerConfigXml2Blob(
        uint dwFlags, nint pConfigDoc,
        out uint pdwSizeOfConfigOut, out nint ppConfigOut,
        out EAP_METHOD_TYPE pEapMethodType, out nint ppEapError);

    /// <summary>
    /// Takes the size and pointer of the config blob from EapHostPeerConfigXml2Blob along with the
    /// credentials node.
    /// </summary>
    [DllImport("eappcfg.dll", CallingConvention = CallingConvention.Winapi)]
    private static extern uint EapHostPeerCredentialsXml2Blob(
        uint dwFlags, nint pCredentialsDoc,
        uint dwSizeOfConfigIn, nint pConfigIn,
        out uint pdwSizeOfCredentialsOut, out nint ppCredentialsOut,
        out EAP_METHOD_TYPE pEapMethodType, out nint ppEapError);

    /// <summary>
    /// Frees the blobs returned by both Xml2Blob calls.
    /// </summary>
    [DllImport("eappcfg.dll", CallingConvention = CallingConvention.Winapi)]
    private static extern void EapHostPeerFreeMemory(nint pData);

    [DllImport("eappcfg.dll", CallingConvention = CallingConvention.Winapi)]
    private static extern void EapHostPeerFreeErrorMemory(nint pEapError);

    /// <summary>
    /// A null pszPhonebook selects the default phonebook, and pszEntry names the entry that
    /// receives the blob.
    /// </summary>
    [DllImport("rasapi32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    private static extern uint RasSetEapUserDataW(
        nint hToken, string? pszPhonebook, string pszEntry,
        nint pbEapData, uint dwSizeofEapData);

    // IID_IXMLDOMNode = {2933BF81-7B36-11D2-B20E-00C04F983E60}
    private static readonly Guid IID_IXMLDOMNode = new("2933BF81-7B36-11D2-B20E-00C04F983E60");

    // eappcfg.dll expects an IXMLDOMNode pointer, so query the document for it.
    private static nint GetXmlDomNodePointer(object comXmlDoc)
    {
        // GetIUnknownForObject adds a reference, which the finally below drops. The node pointer
        // returned holds its own reference, and the caller must release it.
        var docUnknown = Marshal.GetIUnknownForObject(comXmlDoc);
        try
        {
            var hr = Marshal.QueryInterface(docUnknown, in IID_IXMLDOMNode, out var nodePtr);
            if (hr != 0 || nodePtr == IntPtr.Zero)
                throw new InvalidOperationException($"QueryInterface for IXMLDOMNode failed (hr=0x{hr:X8}).");
            return nodePtr;
        }
        finally { Marshal.Release(docUnknown); }
    }

    /// <summary>
    /// Throws InvalidOperationException at the first step that fails, so nothing reaches RAS unless
    /// both conversions succeed.
    /// </summary>
    public static void SetEapUserData(
        string profileName, string eapConfigXml, string username, string password)
    {
        // Returns null when the MSXML 6.0 ProgID is not registered.
        var domType = Type.GetTypeFromProgID("Msxml2.DOMDocument.6.0")
            ?? throw new InvalidOperationException("Msxml2.DOMDocument.6.0 is not available on this system.");

        // Every pointer starts at zero, so if an earlier step throws, the finally block frees only
        // what was actually assigned.
        nint configBlobPtr = IntPtr.Zero, credentialsBlobPtr = IntPtr.Zero;
        nint configErrorPtr = IntPtr.Zero, credentialsErrorPtr = IntPtr.Zero;
        nint configNodePtr = IntPtr.Zero, credentialsNodePtr = IntPtr.Zero;

        try
        {
            // ----- Phase A: connection config blob -----
            dynamic domCfg = Activator.CreateInstance(domType)
                ?? throw new InvalidOperationException("Could not create an MSXML2.DOMDocument60 instance.");
            // loadXML reports parse errors by returning false rather than by throwing.
            if (!domCfg.loadXML(eapConfigXml))
                throw new InvalidOperationException("Failed to parse the EAP connection config XML.");

            configNodePtr = GetXmlDomNodePointer(domCfg);

            // The method type is discarded, but cfgSize is kept because phase B needs it together
            // with configBlobPtr.
            var cfgResult = EapHostPeerConfigXml2Blob(0,
                configNodePtr, out uint cfgSize, out configBlobPtr, out _,
                out configErrorPtr);
            // Either a nonzero result or a null blob counts as failure. The error record is
            // reported only as present or absent, and it is freed in finally.
            if (cfgResult != 0 || configBlobPtr == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    $"EapHostPeerConfigXml2Blob failed (result={cfgResult}, hasError={configErrorPtr != IntPtr.Zero}).");
            }

            // ----- Phase B: user credentials blob -----
            dynamic domCreds = Activator.CreateInstance(domType)
                ?? throw new InvalidOperationException("Could not create an MSXML2.DOMDocument60 instance.");
            // The credentials document is rebuilt from escaped values, so a password such as p<1
            // is written as p&lt;1 and parsed back to p<1.
            if (!domCreds.loadXML(BuildCredentialsXml(username, password)))
                throw new InvalidOperationException("Failed to parse the EAP credentials XML.");

            credentialsNodePtr = GetXmlDomNodePointer(domCreds);

            var credsResult = EapHostPeerCredentialsXml2Blob(0,
                credentialsNodePtr, cfgSize, configBlobPtr,
                out uint credsSize, out credentialsBlobPtr, out _,
                out credentialsErrorPtr);
            // Same failure test as phase A; the config blob stays allocated until finally.
            if (credsResult != 0 || credentialsBlobPtr == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    $"EapHostPeerCredentialsXml2Blob failed (result={credsResult}, hasError={credentialsErrorPtr != IntPtr.Zero}).");
            }

            // ----- Store it in the current user's RAS profile -----
            uint rasResult = RasSetEapUserDataW(
                IntPtr.Zero, null, profileName,
                credentialsBlobPtr, credsSize);

            // A nonzero value is the error code returned by RAS.
            if (rasResult != 0)
                throw new InvalidOperationException($"RasSetEapUserData failed with error {rasResult}.");
        }
        finally
        {
            // The blobs can be freed only after RasSetEapUserDataW has used credentialsBlobPtr,
            // which is why this is done here and not after each phase.
            if (configBlobPtr != IntPtr.Zero) EapHostPeerFreeMemory(configBlobPtr);
            if (credentialsBlobPtr != IntPtr.Zero) EapHostPeerFreeMemory(credentialsBlobPtr);
            if (configErrorPtr != IntPtr.Zero) EapHostPeerFreeErrorMemory(configErrorPtr);
            if (credentialsErrorPtr != IntPtr.Zero) EapHostPeerFreeErrorMemory(credentialsErrorPtr);
            // Release the references QueryInterface handed us in GetXmlDomNodePointer.
            if (configNodePtr != IntPtr.Zero) Marshal.Release(configNodePtr);
            if (credentialsNodePtr != IntPtr.Zero) Marshal.Release(credentialsNodePtr);
        }
    }

    /// <summary>
    /// Builds an EapHostUserCredentials document. The username and password go into the MsChapV2
    /// Username and Password elements, and the same type value is named in EapMethod and in
    /// baseEap:Eap.
    /// </summary>
    private static string BuildCredentialsXml(string username, string password)
    {
        // Escape '&', '<', '>' and quote characters for XML element text.
        var escapedUser = SecurityElement.Escape(username);
        var escapedPass = SecurityElement.Escape(password);

        return $@"<?xml version=""1.0"" ?>
<EapHostUserCredentials xmlns=""http://www.microsoft.com/provisioning/EapHostUserCredentials""
  xmlns:eapCommon=""http://www.microsoft.com/provisioning/EapCommon""
  xmlns:baseEap=""http://www.microsoft.com/provisioning/BaseEapMethodUserCredentials"">
  <EapMethod>
    <eapCommon:Type>26</eapCommon:Type>
    <eapCommon:AuthorId>0</eapCommon:AuthorId>
  </EapMethod>
  <Credentials xmlns:eapUser=""http://www.microsoft.com/provisioning/EapUserPropertiesV1""
    xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
    xmlns:baseEap=""http://www.microsoft.com/provisioning/BaseEapUserPropertiesV1""
    xmlns:MsChapV2=""http://www.microsoft.com/provisioning/MsChapV2UserPropertiesV1"">
    <baseEap:Eap>
      <baseEap:Type>26</baseEap:Type>
      <MsChapV2:EapType>
        <MsChapV2:Username>{escapedUser}</MsChapV2:Username>
        <MsChapV2:Password>{escapedPass}</MsChapV2:Password>
      </MsChapV2:EapType>
    </baseEap:Eap>
  </Credentials>
</EapHostUserCredentials>";
    }

    /// <summary>
    /// Matches the native sequential layout; here it serves only as a discarded out parameter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct EAP_METHOD_TYPE
    {
        public EAP_TYPE EapType;
        public uint AuthorId;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct EAP_TYPE
    {
        /// <summary>
        /// Sequential layout pads three bytes after this byte so VendorId sits at offset 4, which
        /// makes EAP_TYPE 12 bytes and EAP_METHOD_TYPE 16.
        /// </summary>
        public byte Type;
        public uint VendorId;
        public uint VendorType;
    }
}
