<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a web shop order into the import data that Importer reads. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:nav="urn:navision" exclude-result-prefixes="nav">
  <xsl:output indent="yes" />

  <xsl:template match="/Order">
    <xsl:variable name="known" select="nav:RecordExists('Customer', concat('E-Mail=', Customer/@Email))" />
    <Import>
      <Series><Table>Customer</Table><Field>No.-</Field><Code>CUST</Code><PrimaryKey>1</PrimaryKey></Series>
      <Series><Table>Sales_Header</Table><Field>No.-</Field><Code>S-ORD</Code><PrimaryKey>1</PrimaryKey></Series>
      <Series><Table>Purchase_Header</Table><Field>No.-</Field><Code>P-ORD</Code><PrimaryKey>1</PrimaryKey></Series>
      <Reference><SourceTable>Customer</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Sales_Header</DestTable><DestColumn>Sell-to_Customer_No.</DestColumn></Reference>
      <Reference><SourceTable>Sales_Header</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Sales_Line</DestTable><DestColumn>Document_No.-</DestColumn></Reference>
      <xsl:for-each select="Line">
        <RequiredItem><Table>Item</Table><Field>No.</Field><Value><xsl:value-of select="@Item" /></Value></RequiredItem>
        <xsl:if test="@Vendor">
          <Reference><SourceTable>Purchase_Header</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Purchase_Line</DestTable><DestColumn>Document_No.-</DestColumn><InnerKey><xsl:value-of select="concat(../@Number, '/', position())" /></InnerKey></Reference>
        </xsl:if>
      </xsl:for-each>
      <Customer>
        <E-Mail-><xsl:value-of select="Customer/@Email" /></E-Mail->
        <xsl:choose>
          <xsl:when test="$known">
            <Wmx2Nav_RowAction>None</Wmx2Nav_RowAction>
          </xsl:when>
          <xsl:otherwise>
            <Name><xsl:value-of select="Customer/@Name" /></Name>
            <City><xsl:value-of select="Customer/@City" /></City>
            <Wmx2Nav_SaveCustomerNo><xsl:value-of select="Customer/@Id" /></Wmx2Nav_SaveCustomerNo>
          </xsl:otherwise>
        </xsl:choose>
      </Customer>
      <Sales_Header>
        <Document_Type>1</Document_Type>
        <External_Document_No.-><xsl:value-of select="@Number" /></External_Document_No.->
        <Order_Date><xsl:value-of select="@Date" /></Order_Date>
      </Sales_Header>
      <xsl:for-each select="Line">
        <Sales_Line>
          <Document_Type>1</Document_Type>
          <Document_No.-><xsl:value-of select="../@Number" /></Document_No.->
          <Line_No.-><xsl:value-of select="position() * 10000" /></Line_No.->
          <No.><xsl:value-of select="@Item" /></No.>
          <Quantity><xsl:value-of select="@Quantity" /></Quantity>
          <Unit_Price><xsl:value-of select="@Price" /></Unit_Price>
        </Sales_Line>
      </xsl:for-each>
      <xsl:for-each select="Line">
        <xsl:if test="@Vendor">
          <Purchase_Header>
            <Document_Type>1</Document_Type>
            <Your_Reference-><xsl:value-of select="concat(../@Number, '/', position())" /></Your_Reference->
            <Buy-from_Vendor_No.><xsl:value-of select="@Vendor" /></Buy-from_Vendor_No.>
          </Purchase_Header>
          <Purchase_Line>
            <Document_Type>1</Document_Type>
            <Document_No.-><xsl:value-of select="concat(../@Number, '/', position())" /></Document_No.->
            <Line_No.->10000</Line_No.->
            <No.><xsl:value-of select="@Item" /></No.>
            <Quantity><xsl:value-of select="@Quantity" /></Quantity>
            <Sales_Order_Line_No.><xsl:value-of select="position() * 10000" /></Sales_Order_Line_No.>
          </Purchase_Line>
        </xsl:if>
      </xsl:for-each>
    </Import>
  </xsl:template>
</xsl:stylesheet>
