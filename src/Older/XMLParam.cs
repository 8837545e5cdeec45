    /// <summary>
    /// Builds groupActivation XML request bodies for creating and completing one activation of a
    /// line item, identified by line item id and product key, with the locking criteria and lock
    /// code placed in a LOCKING attribute group. The two methods differ only in the attribute
    /// names: the standalone form uses CLIENT_1_ attributes and the network form PRIMARY_1_
    /// attributes. Arguments are inserted verbatim by string concatenation.
    /// </summary>
    public static class XMLParam
    {
        /// <summary>
        /// Returns the request with activation quantity 1, device name Device_Server01 and
        /// notification off, with the lock criteria marked read-only while the lock code stays
        /// editable.
        /// </summary>
        public static string getCreateAndCompleteActivationStandaloneXML(string LineItemId, string productKey, string lockCriteria, string lockcode)
        {
            // The leading space and the space after groupActivationId= are part of the returned
            // string.
            return " <groupActivation groupActivationId= \"0\" >" +
                "<userInput>" +
                "<sendNotification>false</sendNotification>" +
                "<activatorEmailId></activatorEmailId>" +
                "<activateeEmailId></activateeEmailId>" +
                "<comments>test</comments>" +
                "<executedBy>admin</executedBy>" +
                "<lineItem>" +
                "<aid></aid>" +
                "<externalId></externalId>" +
                "<lineItemIdentifier>" +
                "<lineItemId>" + LineItemId + "</lineItemId>" +
                "<productKey>" + productKey + "</productKey>" +
                "</lineItemIdentifier>" +
                "<deviceName>Device_Server01</deviceName>" +
                "<activationQuantity>1</activationQuantity>" +
                "<activationAttributes>" +
                "<attributeGroup groupName=\"LOCKING\">" +
                "<attribute>" +
                "<attributeName>CLIENT_1_CRITERIA</attributeName>" +
                "<attributeValue>" + lockCriteria + "</attributeValue>" +
                "<readOnly>true</readOnly>" +
                "</attribute>" +
                "<attribute>" +
                "<attributeName>CLIENT_1_INFO</attributeName>" +
                "<attributeValue>" + lockcode + "</attributeValue>" +
                "<readOnly>false</readOnly>" +
                " </attribute></attributeGroup></activationAttributes></lineItem></userInput> </groupActivation>";

        }

        /// <summary>
        /// For the same arguments the output text matches the standalone method apart from the two
        /// attribute names, so a change to any shared element must be made in both methods.
        /// </summary>
        public static string getCreateAndCompleteActivationNetworkXML(string LineItemId, string productKey, string lockCriteria, string lockcode)
        {
            return " <groupActivation groupActivationId= \"0\" >" +
      "<userInput>" +
      "<sendNotification>false</sendNotification>" +
      "<activatorEmailId></activatorEmailId>" +
      "<activateeEmailId></activateeEmailId>" +
      "<comments>test</comments>" +
      "<executedBy>admin</executedBy>" +
      "<lineItem>" +
      "<aid></aid>" +
      "<externalId></externalId>" +
      "<lineItemIdentifier>" +
      "<lineItemId>" + LineItemId + "</lineItemId>" +
      "<productKey>" + productKey + "</productKey>" +
      "</lineItemIdentifier>" +
      "<deviceName>Device_Server01</deviceName>" +
      "<activationQuantity>1</activationQuantity>" +
      "<activationAttributes>" +
      "<attributeGroup groupName=\"LOCKING\">" +
      "<attribute>" +
      "<attributeName>PRIMARY_1_CRITERIA</attributeName>" +
      "<attributeValue>" + lockCriteria + "</attributeValue>" +
      "<readOnly>true</readOnly>" +
      "</attribute>" +
      "<attribute>" +
      "<attributeName>PRIMARY_1_INFO</attributeName>" +
      "<attributeValue>" + lockcode + "</attributeValue>" +
      "<readOnly>false</readOnly>" +
      " </attribute></attributeGroup></activationAttributes></lineItem></userInput> </groupActivation>";

        }
    }
