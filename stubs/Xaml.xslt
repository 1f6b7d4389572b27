<?xml version="1.0"?>
<!-- Stands in for the Windows Phone XAML build: makes a view's partial class, with a field for each
     named element and InitializeComponent, which loads the view and finds them. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:template match="/*">
    <xsl:variable name="class" select="substring-after(@x:Class, '.')" />
    <xsl:value-of select="concat('using System; using System.Windows.Controls; using System.Windows.Shapes; using Microsoft.Phone.Controls;&#10;namespace ', substring-before(@x:Class, '.'), ' { public partial class ', $class, ' {&#10;')" />
    <xsl:for-each select="//*[@x:Name]">
      <xsl:value-of select="concat('internal ', local-name(), ' ', @x:Name, ';&#10;')" />
    </xsl:for-each>
    <xsl:value-of select="concat('public void InitializeComponent() {&#10;System.Windows.Application.LoadComponent(this, new Uri(&quot;/PregCalc;component/', $class, '.xaml&quot;, UriKind.Relative));&#10;')" />
    <xsl:for-each select="//*[@x:Name]">
      <xsl:value-of select="concat(@x:Name, ' = (', local-name(), ')FindName(&quot;', @x:Name, '&quot;);&#10;')" />
    </xsl:for-each>
    <xsl:text>} } }&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
