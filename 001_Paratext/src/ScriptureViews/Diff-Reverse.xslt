<?xml version="1.0" encoding="utf-8"?>
<!--
	Diff view, reverse: the XHTML fragment of Diff.xslt, as edited, back to the USFM of the side
	shown. As Standard-Reverse.xslt: a "usfm:N:TEXT" comment gives its unescaped TEXT, a text node
	gives itself, <br/> a line break, and a verse or chapter number shown after its usfm comment is
	not USFM. Not USFM either: the text of the other side that a removedtext span shows first (text
	put after it, as an undone change is, counts), and the line telling a chapter is unchanged.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:ext="urn:extensions" exclude-result-prefixes="ext">
	<xsl:output method="text" encoding="utf-8"/>

	<!-- The line break that begins a paragraph's marker is left out before the first one. -->
	<xsl:template match="comment()">
		<xsl:if test="starts-with(., 'usfm:')">
			<xsl:variable name="text" select="ext:UnescapeComment(substring-after(substring-after(., 'usfm:'), ':'))"/>
			<xsl:variable name="skip" select="number(not(preceding::node()) and starts-with(translate($text, '&#13;', ''), '&#10;')) * (1 + number(starts-with($text, '&#13;')))"/>
			<xsl:call-template name="lines">
				<xsl:with-param name="text" select="substring($text, 1 + $skip)"/>
			</xsl:call-template>
		</xsl:if>
	</xsl:template>

	<!-- XML parsing turns CRLF into LF, so each LF is written as CRLF again. -->
	<xsl:template name="lines">
		<xsl:param name="text"/>
		<xsl:variable name="t" select="translate($text, '&#13;', '')"/>
		<xsl:choose>
			<xsl:when test="contains($t, '&#10;')">
				<xsl:value-of select="substring-before($t, '&#10;')"/>
				<xsl:text>&#13;&#10;</xsl:text>
				<xsl:call-template name="lines">
					<xsl:with-param name="text" select="substring-after($t, '&#10;')"/>
				</xsl:call-template>
			</xsl:when>
			<xsl:otherwise><xsl:value-of select="$t"/></xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template match="br">
		<xsl:text>&#13;&#10;</xsl:text>
	</xsl:template>

	<xsl:template match="head | style | script"/>

	<!-- An element begun by a usfm:N comment with N > 0 (verse, chapter) shows its number, the last
		N characters of the marker text, in its first text node. Text typed before or after the
		number stays on that side of the marker; a number changed by the user replaces the old one,
		and one deleted deletes the marker. The selection marks of FormattedEditorControl
		(U+E000, U+E001) are kept. -->
	<xsl:template match="*[node()[1][self::comment()][starts-with(., 'usfm:') and not(starts-with(., 'usfm:0:'))]]">
		<xsl:variable name="n" select="substring-before(substring-after(node()[1], 'usfm:'), ':')"/>
		<xsl:variable name="raw" select="ext:UnescapeComment(substring-after(substring-after(node()[1], 'usfm:'), ':'))"/>
		<xsl:variable name="marker" select="normalize-space($raw)"/>
		<xsl:variable name="number" select="substring($marker, string-length($marker) - $n + 1)"/>
		<xsl:variable name="text" select="text()[1]"/>
		<xsl:variable name="plain" select="normalize-space(translate($text, '&#xE000;&#xE001;', ''))"/>
		<xsl:choose>
			<xsl:when test="contains($text, $number)">
				<xsl:value-of select="substring-before($text, $number)"/>
				<xsl:apply-templates select="node()[1]"/>
				<xsl:value-of select="substring-after($text, $number)"/>
			</xsl:when>
			<xsl:otherwise>
				<xsl:if test="$plain != ''">
					<xsl:call-template name="lines">
						<xsl:with-param name="text" select="concat(substring($raw, 1, string-length($raw) - $n - 1), $plain, ' ')"/>
					</xsl:call-template>
				</xsl:if>
				<xsl:value-of select="translate($text, translate($text, '&#xE000;&#xE001;', ''), '')"/>
			</xsl:otherwise>
		</xsl:choose>
		<xsl:apply-templates select="node()[position() &gt; 1][generate-id() != generate-id($text)]"/>
	</xsl:template>

	<xsl:template match="span[@class = 'removedtext']">
		<xsl:apply-templates select="node()[position() &gt; 1]"/>
	</xsl:template>

	<xsl:template match="p[@class = 'unchanged']"/>
</xsl:stylesheet>
