/*
 * Exposes three remote function modules, each returning an organizational structure as XML bytes,
 * as typed methods on a subclass of the SAP .NET Connector's SAPClient. Each method takes the
 * function's inputs as strings, hands them in declared order to the inherited SAPInvoke, and
 * unpacks the returned object array into a BAPIRET1 status structure and a byte array. Attributes
 * on every parameter carry its ABAP name, RFC type, direction, optional flag and length, plus the
 * SOAP element names used for requests and responses. The constructors only forward to the base
 * class, so connection setup happens there.
 */
namespace SapSupport {
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System;
using SAP.Connector;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml;


/// <summary>
/// The binding attribute supplies the RFC functions namespace that every method's request and
/// response namespace repeats; keep them the same if either changes.
/// </summary>
[global::System.Web.Services.WebServiceBindingAttribute(Name="dummy.Binding", Namespace="urn:sap-com:document:sap:rfc:functions")]
[global::System.SerializableAttribute()]
public class SAPProxyForAdapter : SAPClient {
    
    /// <summary>
    /// No connection string is set here, so one must be supplied through the base class before any
    /// method is called.
    /// </summary>
    public SAPProxyForAdapter() {
    }
    
    /// <summary>
    /// The connection string goes unchanged to SAPClient, which owns the connection.
    /// </summary>
    public SAPProxyForAdapter(string connectionString) : 
            base(connectionString) {
    }

    /// <summary>
    /// Lets the proxy be placed in a component container, passed straight to the base constructor.
    /// </summary>
    public SAPProxyForAdapter(global::System.ComponentModel.IContainer container) :
        base (container) {
    }
    
    /// <summary>
    /// Date inputs are strings of length 8, I_Objid allows 45 characters, and only I_Viewid is
    /// marked Optional=false; all other inputs are optional. The XML element names differ in
    /// spelling from the AbapName values, so both must be kept when renaming.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HCM_GET_ORGSTRUCTURE_AS_XML", RequestNamespace="urn:sap-com:document:sap:rfc:functions", RequestElementName="HCM_GET_ORGSTRUCTURE_AS_XML", ResponseNamespace="urn:sap-com:document:sap:rfc:functions", ResponseElementName="HCM_GET_ORGSTRUCTURE_AS_XML.Response")]
    [RfcMethodAttribute(AbapName="HCM_GET_ORGSTRUCTURE_AS_XML")]
    public virtual void Hcm_Get_Orgstructure_As_Xml([global::System.Xml.Serialization.XmlElementAttribute("I_--5fBEGINDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_BEGINDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8)] string I_Begindate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fENDDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ENDDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8)] string I_Enddate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fKEYDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_KEYDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8)] string I_Keydate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOBJID", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OBJID", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=45)] string I_Objid, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fORGSCENARIO", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ORGSCENARIO", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=4)] string I_Orgscenario, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOTYPE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OTYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2)] string I_Otype, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fPLANVARIANT", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_PLANVARIANT", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2)] string I_Planvariant, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fVIEWID", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_VIEWID", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=false, Direction=RFCINOUT.IN, Length=6)] string I_Viewid, [global::System.Xml.Serialization.XmlElementAttribute("RETURN", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="RETURN", RfcType=RFCTYPE.RFCTYPE_STRUCTURE, Optional=true, Direction=RFCINOUT.OUT)] out BAPIRET1 Return0, [RfcParameterAttribute(AbapName="XMLSTRING", RfcType=RFCTYPE.RFCTYPE_XSTRING, Optional=true, Direction=RFCINOUT.OUT)] [global::System.Xml.Serialization.XmlElementAttribute("XMLSTRING", IsNullable=false, Namespace="")] out System.Byte[] Xmlstring) {
        // The first argument is the .NET method name, not the AbapName. The input values are
        // listed in the same order as the IN parameters are declared; keep the two in step when
        // adding or moving a parameter.
        object[] results = this.SAPInvoke("Hcm_Get_Orgstructure_As_Xml", new object[] {
                    I_Begindate,
                    I_Enddate,
                    I_Keydate,
                    I_Objid,
                    I_Orgscenario,
                    I_Otype,
                    I_Planvariant,
                    I_Viewid});
        // The results array holds the OUT values in declared order, so index 0 is the RETURN
        // structure; a value of another type makes this cast throw InvalidCastException.
        Return0 = ((BAPIRET1)(results[0]));
        // Index 1 is XMLSTRING, declared as RFCTYPE_XSTRING, so it arrives as raw bytes; turning
        // it into text is left to the caller.
        Xmlstring = ((System.Byte[])(results[1]));
    }
    
    /// <summary>
    /// Same inputs and outputs as Hcm_Get_Orgstructure_As_Xml, but each parameter also carries
    /// Length2, which is twice its Length in every case here (8 to 16, 45 to 90, 6 to 12).
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ZHCM_GET_ORGSTRUCTURE_AS_XML", RequestNamespace="urn:sap-com:document:sap:rfc:functions", RequestElementName="ZHCM_GET_ORGSTRUCTURE_AS_XML", ResponseNamespace="urn:sap-com:document:sap:rfc:functions", ResponseElementName="ZHCM_GET_ORGSTRUCTURE_AS_XML.Response")]
    [RfcMethodAttribute(AbapName="ZHCM_GET_ORGSTRUCTURE_AS_XML")]
    public virtual void Zhcm_Get_Orgstructure_As_Xml([global::System.Xml.Serialization.XmlElementAttribute("I_--5fBEGINDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_BEGINDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Begindate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fENDDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ENDDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Enddate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fKEYDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_KEYDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Keydate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOBJID", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OBJID", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=45, Length2=90)] string I_Objid, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fORGSCENARIO", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ORGSCENARIO", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=4, Length2=8)] string I_Orgscenario, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOTYPE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OTYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2, Length2=4)] string I_Otype, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fPLANVARIANT", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_PLANVARIANT", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2, Length2=4)] string I_Planvariant, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fVIEWID", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_VIEWID", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=false, Direction=RFCINOUT.IN, Length=6, Length2=12)] string I_Viewid, [global::System.Xml.Serialization.XmlElementAttribute("RETURN", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="RETURN", RfcType=RFCTYPE.RFCTYPE_STRUCTURE, Optional=true, Direction=RFCINOUT.OUT)] out BAPIRET1 Return0, [global::System.Xml.Serialization.XmlElementAttribute("XMLSTRING", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="XMLSTRING", RfcType=RFCTYPE.RFCTYPE_XSTRING, Optional=true, Direction=RFCINOUT.OUT)] out System.Byte[] Xmlstring) {
        // Same positional order as the first method, eight inputs ending with I_Viewid; only the
        // method name passed to SAPInvoke differs.
        object[] results = this.SAPInvoke("Zhcm_Get_Orgstructure_As_Xml", new object[] {
                    I_Begindate,
                    I_Enddate,
                    I_Keydate,
                    I_Objid,
                    I_Orgscenario,
                    I_Otype,
                    I_Planvariant,
                    I_Viewid});
        // Index 0 is again the RETURN structure, matching the first declared OUT parameter.
        Return0 = ((BAPIRET1)(results[0]));
        // Index 1 carries the XML bytes; callers get the array as returned, including null if the
        // invoke returns none.
        Xmlstring = ((System.Byte[])(results[1]));
    }
    
    /// <summary>
    /// Unlike the other two methods, this one takes I_Orgview (required, length 15, Length2 30) in
    /// place of I_Viewid, and the parameters run in a different order, with I_Orgview placed
    /// between I_Orgscenario and I_Otype.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HRMSS_GET_ORGSTRUCTURE_AS_XML", RequestNamespace="urn:sap-com:document:sap:rfc:functions", RequestElementName="HRMSS_GET_ORGSTRUCTURE_AS_XML", ResponseNamespace="urn:sap-com:document:sap:rfc:functions", ResponseElementName="HRMSS_GET_ORGSTRUCTURE_AS_XML.Response")]
    [RfcMethodAttribute(AbapName="HRMSS_GET_ORGSTRUCTURE_AS_XML")]
    public virtual void Hrmss_Get_Orgstructure_As_Xml([global::System.Xml.Serialization.XmlElementAttribute("I_--5fBEGINDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_BEGINDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Begindate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fENDDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ENDDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Enddate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fKEYDATE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_KEYDATE", RfcType=RFCTYPE.RFCTYPE_DATE, Optional=true, Direction=RFCINOUT.IN, Length=8, Length2=16)] string I_Keydate, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOBJID", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OBJID", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=45, Length2=90)] string I_Objid, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fORGSCENARIO", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ORGSCENARIO", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=4, Length2=8)] string I_Orgscenario, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fORGVIEW", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_ORGVIEW", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=false, Direction=RFCINOUT.IN, Length=15, Length2=30)] string I_Orgview, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fOTYPE", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_OTYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2, Length2=4)] string I_Otype, [global::System.Xml.Serialization.XmlElementAttribute("I_--5fPLANVARIANT", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="I_PLANVARIANT", RfcType=RFCTYPE.RFCTYPE_CHAR, Optional=true, Direction=RFCINOUT.IN, Length=2, Length2=4)] string I_Planvariant, [global::System.Xml.Serialization.XmlElementAttribute("RETURN", IsNullable=false, Namespace="")] [RfcParameterAttribute(AbapName="RETURN", RfcType=RFCTYPE.RFCTYPE_STRUCTURE, Optional=true, Direction=RFCINOUT.OUT)] out BAPIRET1 Return0, [RfcParameterAttribute(AbapName="XMLSTRING", RfcType=RFCTYPE.RFCTYPE_XSTRING, Optional=true, Direction=RFCINOUT.OUT)] [global::System.Xml.Serialization.XmlElementAttribute("XMLSTRING", IsNullable=false, Namespace="")] out System.Byte[] Xmlstring) {
        // I_Orgview sits sixth in this array, matching its declared position; copying the argument
        // order from the other methods would shift the last three values onto the wrong
        // parameters.
        object[] results = this.SAPInvoke("Hrmss_Get_Orgstructure_As_Xml", new object[] {
                    I_Begindate,
                    I_Enddate,
                    I_Keydate,
                    I_Objid,
                    I_Orgscenario,
                    I_Orgview,
                    I_Otype,
                    I_Planvariant});
        // The OUT order is the same as in the other methods, so RETURN is still at index 0.
        Return0 = ((BAPIRET1)(results[0]));
        // XMLSTRING is still at index 1 and comes back as raw bytes, as in the other two methods.
        Xmlstring = ((System.Byte[])(results[1]));
    }
}
}
