<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/registration">
    <html>
      <head><title>Registration to approve: <xsl:value-of select="EVENTTITLE" /></title></head>
      <body>
        <p><xsl:value-of select="FIRSTNAME" /><xsl:text> </xsl:text><xsl:value-of select="LASTNAME" /> registered for <b><xsl:value-of select="EVENTTITLE" /></b> on <xsl:value-of select="EVENTDATE" />; the registration needs your approval.</p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
