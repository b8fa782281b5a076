<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/registration">
    <html>
      <head><title>New registration: <xsl:value-of select="EVENTTITLE" /></title></head>
      <body>
        <p><xsl:value-of select="FIRSTNAME" /><xsl:text> </xsl:text><xsl:value-of select="LASTNAME" /> (<xsl:value-of select="EMAIL" />) registered for <b><xsl:value-of select="EVENTTITLE" /></b> on <xsl:value-of select="EVENTDATE" /> with <xsl:value-of select="TICKETS" /> ticket(s).</p>
        <xsl:if test="PAYMENTSTATUS != ''"><p>Payment: <xsl:value-of select="PAYMENTSTATUS" />, total <xsl:value-of select="TOTAL" /></p></xsl:if>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
