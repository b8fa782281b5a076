<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/registration">
    <html>
      <head><title>Invitation: <xsl:value-of select="EVENTTITLE" /></title></head>
      <body>
        <p>Dear <xsl:value-of select="FIRSTNAME" /><xsl:text> </xsl:text><xsl:value-of select="LASTNAME" />,</p>
        <p>you are invited to <b><xsl:value-of select="EVENTTITLE" /></b> on <xsl:value-of select="EVENTDATE" />.</p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
