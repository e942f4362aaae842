<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the serialised CLogRecord array of CImportLog.Save into an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/">
    <html>
      <head><title>Import log</title></head>
      <body>
        <h1>Import log</h1>
        <table border="1" cellpadding="3">
          <tr><th>Type</th><th>Text</th></tr>
          <xsl:for-each select="ArrayOfCLogRecord/CLogRecord">
            <tr>
              <td><xsl:value-of select="@Type"/></td>
              <td><xsl:value-of select="@Text"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
