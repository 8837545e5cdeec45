/// <summary>
/// Builds groupActivation XML text for a create-and-complete activation by joining fixed markup
/// with the caller's line item id, product key, lock criteria and lock code. The arguments are
/// inserted verbatim. Both methods share the same fixed fields: notification off, comment "test",
/// executedBy admin, device name Device_Server01 and activation quantity 1. They differ only in the
/// attributes of the LOCKING group.
/// </summary>
public static class XMLParam
{
    /// <summary>
    /// The LOCKING group holds two attributes: CLIENT_1_CRITERIA, set read-only to lockCriteria,
    /// and CLIENT_1_INFO, left editable with lockcode. For example, LineItemId "L1" and productKey
    /// "K1" yield &lt;lineItemId&gt;L1&lt;/lineItemId&gt;&lt;productKey&gt;K1&lt;/productKey&gt;.
    /// </summary>
    public static string getCreateAndCompleteActivationStandaloneXML(string LineItemId, string productKey,
        string lockCriteria, string lockcode)
    {
        return " <groupActivation groupActivationId= \"0\" >" +
            "<userInput><sendNotification>false</sendNotification>" +
            "<activatorEmailId></activatorEmailId><activateeEmailId></activateeEmailId><comments>test</comments>" +
            "<executedBy>admin</executedBy><lineItem><aid></aid><externalId></externalId>" +
            "<lineItemIdentifier><lineItemId>" + LineItemId + "</lineItemId><productKey>" + productKey +
            "</productKey></lineItemIdentifier><deviceName>Device_Server01</deviceName><activationQuantity>1</activationQuantity>" +
            "<activationAttributes><attributeGroup groupName=\"LOCKING\">" +
            "<attribute><attributeName>CLIENT_1_CRITERIA</attributeName><attributeValue>" + lockCriteria + "</attributeValue>" +
            "<readOnly>true</readOnly></attribute>" +
            "<attribute><attributeName>CLIENT_1_INFO</attributeName><attributeValue>" + lockcode + "</attributeValue>" +
            "<readOnly>false</readOnly> </attribute></attributeGroup></activationAttributes></lineItem></userInput> </groupActivation>";


    }


    /// <summary>
    /// Fills four LOCKING attributes from two arguments: lockCriteria and lockcode go first into
    /// PRIMARY_1_CRITERIA and PRIMARY_1_INFO, then again into CLIENT_1_CRITERIA and CLIENT_1_INFO.
    /// The primary and client locking values are therefore always identical, and each CRITERIA
    /// entry is read-only while each INFO entry is editable.
    /// </summary>
    public static string getCreateAndCompleteActivationNetworkXML(string LineItemId, string productKey,
      string lockCriteria, string lockcode)
    {
        return " <groupActivation groupActivationId= \"0\" >" +
            "<userInput><sendNotification>false</sendNotification>" +
            "<activatorEmailId></activatorEmailId><activateeEmailId></activateeEmailId><comments>test</comments>" +
            "<executedBy>admin</executedBy><lineItem><aid></aid><externalId></externalId>" +
            "<lineItemIdentifier><lineItemId>" + LineItemId + "</lineItemId><productKey>" + productKey +
            "</productKey></lineItemIdentifier><deviceName>Device_Server01</deviceName><activationQuantity>1</activationQuantity>" +
            "<activationAttributes><attributeGroup groupName=\"LOCKING\">" +
            "<attribute><attributeName>PRIMARY_1_CRITERIA</attributeName><attributeValue>" + lockCriteria + "</attributeValue>" +
            "<readOnly>true</readOnly></attribute>" +
            "<attribute><attributeName>PRIMARY_1_INFO</attributeName><attributeValue>" + lockcode + "</attributeValue>" +
            "<readOnly>false</readOnly> </attribute>" +


             "<attribute><attributeName>CLIENT_1_CRITERIA</attributeName><attributeValue>" + lockCriteria + "</attributeValue>" +
            "<readOnly>true</readOnly></attribute>" +
            "<attribute><attributeName>CLIENT_1_INFO</attributeName><attributeValue>" + lockcode + "</attributeValue>" +
            "<readOnly>false</readOnly> </attribute>" +

            "</attributeGroup></activationAttributes></lineItem></userInput> </groupActivation>";


    }
}
