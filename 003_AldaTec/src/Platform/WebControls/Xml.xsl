<?xml version="1.0" encoding="utf-8"?>
<!-- The default template of XslView: the rows of the data source as a table, one column per field. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/Rows">
    <table class="ms-listviewtable">
      <xsl:apply-templates select="RowGroup|Row" />
    </table>
  </xsl:template>
  <xsl:template match="RowGroup">
    <tr><th colspan="{count(Row[1]/Col)}"><xsl:value-of select="@name" /></th></tr>
    <xsl:apply-templates select="Row" />
  </xsl:template>
  <xsl:template match="Row">
    <tr id="row{@id}">
      <xsl:for-each select="Col">
        <td class="ms-vb2">
          <xsl:choose>
            <xsl:when test="ShortDate"><xsl:value-of select="ShortDate" /></xsl:when>
            <xsl:otherwise><xsl:value-of select="." /></xsl:otherwise>
          </xsl:choose>
        </td>
      </xsl:for-each>
    </tr>
  </xsl:template>
</xsl:stylesheet>
