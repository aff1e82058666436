<?xml version="1.0" encoding="utf-8"?>
<!--
	Diff view, forward: the XML of a compared text (as DiffToXml writes it) to the XHTML fragment
	the compare window shows. Markers are kept as in the Standard view, in "usfm:N:TEXT" comments
	(N = how many characters of TEXT are shown as text), with the ids cv<chapter>_<verse>, so
	Diff-Reverse.xslt gets the USFM of the shown side back. A change gets the comment
	"diffid:<id>" as its last child: changed text is a span of class diffadd (or diffremove) around
	the text, and a changed marker is such a span around its comment (and number). Text of the
	other side (an element with difftext) is a span of class removedtext (or addedtext) holding the
	text, the tooltip comment and the id comment; when that side is hidden (HideDiffOp), the span
	holds the id comment only (undoing the change puts the old text there).
	HideUnchangedPara hides the paragraphs without a change, ExtraParaStyle is added to the style
	of each paragraph, and a chapter without a change says so (UnchangedChapterPre, number,
	UnchangedChapterPost) when unchanged paragraphs are hidden.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:ext="urn:extensions" exclude-result-prefixes="ext">
	<xsl:output method="xml" omit-xml-declaration="yes" indent="no" encoding="utf-8"/>
	<xsl:param name="scrTextDir"/>
	<xsl:param name="HideDiffOp" select="''"/>
	<xsl:param name="HideUnchangedPara" select="false()"/>
	<xsl:param name="ExtraParaStyle" select="''"/>
	<xsl:param name="UnchangedChapterPre" select="'Chapter '"/>
	<xsl:param name="UnchangedChapterPost" select="' unchanged'"/>
	<xsl:variable name="crlf" select="'&#13;&#10;'"/>

	<!-- A marker: its usfm comment and shown text, inside a change span when the marker changed. -->
	<xsl:template name="marker">
		<xsl:param name="text"/>
		<xsl:param name="shown" select="''"/>
		<xsl:param name="op" select="@diffop"/>
		<xsl:param name="id" select="@diffid"/>
		<xsl:choose>
			<xsl:when test="$op">
				<span class="diff{$op}">
					<xsl:comment>usfm:<xsl:value-of select="string-length($shown)"/>:<xsl:value-of select="ext:EscapeComment(string($text))"/></xsl:comment>
					<xsl:value-of select="$shown"/>
					<xsl:comment>diffid:<xsl:value-of select="$id"/></xsl:comment>
				</span>
			</xsl:when>
			<xsl:otherwise>
				<xsl:comment>usfm:<xsl:value-of select="string-length($shown)"/>:<xsl:value-of select="ext:EscapeComment(string($text))"/></xsl:comment>
				<xsl:value-of select="$shown"/>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- The style of a paragraph: hidden when unchanged and so asked, then ExtraParaStyle. -->
	<xsl:template name="parastyle">
		<xsl:param name="changed"/>
		<xsl:variable name="style">
			<xsl:if test="$HideUnchangedPara and not($changed)">display:none;</xsl:if>
			<xsl:value-of select="$ExtraParaStyle"/>
		</xsl:variable>
		<xsl:if test="$style != ''">
			<xsl:attribute name="style"><xsl:value-of select="$style"/></xsl:attribute>
		</xsl:if>
	</xsl:template>

	<xsl:template match="/usfm">
		<div class="usfm"><xsl:apply-templates/></div>
	</xsl:template>

	<!-- Book and chapter hold the paragraphs that follow them; those are shown after their line. -->
	<xsl:template match="book">
		<p class="usfm_{@style}">
			<xsl:call-template name="parastyle">
				<xsl:with-param name="changed" select="@diffop or node()[not(self::para)]/descendant-or-self::*/@diffop"/>
			</xsl:call-template>
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="marker">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ', @id, ' ')"/>
			</xsl:call-template>
			<xsl:apply-templates select="node()[not(self::para)]"/>
		</p>
		<xsl:apply-templates select="para"/>
	</xsl:template>

	<xsl:template match="chapter">
		<p class="usfm_{@style}" id="cv{@number}_0">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="marker">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ', @number, ' ')"/>
				<xsl:with-param name="shown" select="@number"/>
			</xsl:call-template>
			<xsl:apply-templates select="node()[not(self::para)]"/>
		</p>
		<xsl:if test="$HideUnchangedPara and not(.//@diffop)">
			<p class="unchanged"><xsl:value-of select="concat($UnchangedChapterPre, @number, $UnchangedChapterPost)"/></p>
		</xsl:if>
		<xsl:apply-templates select="para"/>
	</xsl:template>

	<xsl:template match="para">
		<p class="usfm_{@style}">
			<xsl:call-template name="parastyle">
				<xsl:with-param name="changed" select="descendant-or-self::*/@diffop"/>
			</xsl:call-template>
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="marker">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ')"/>
			</xsl:call-template>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="verse">
		<xsl:variable name="chapter" select="(ancestor::chapter | preceding::chapter)[last()]"/>
		<span class="usfm_{@style}">
			<xsl:if test="$chapter">
				<xsl:attribute name="id">cv<xsl:value-of select="$chapter/@number"/>_<xsl:value-of select="@number"/></xsl:attribute>
			</xsl:if>
			<xsl:call-template name="marker">
				<xsl:with-param name="text" select="concat('\', @style, ' ', @number, ' ')"/>
				<xsl:with-param name="shown" select="@number"/>
			</xsl:call-template>
		</span>
	</xsl:template>

	<!-- Character styles and notes (a note's content shown in place): the end marker is a change
		of its own when closediffop says so. -->
	<xsl:template match="char | note">
		<span class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="marker">
				<xsl:with-param name="text" select="concat('\', @style, ' ', @caller, substring(' ', 1, string-length(@caller)))"/>
			</xsl:call-template>
			<xsl:apply-templates/>
			<xsl:if test="not(@closed = 'false')">
				<xsl:call-template name="marker">
					<xsl:with-param name="text" select="concat('\', @style, '*')"/>
					<xsl:with-param name="op" select="@closediffop"/>
					<xsl:with-param name="id" select="@closediffid"/>
				</xsl:call-template>
			</xsl:if>
		</span>
	</xsl:template>

	<!-- An end marker with nothing to end is shown as text, so it stays USFM as it is. -->
	<xsl:template match="unmatched">
		<xsl:choose>
			<xsl:when test="@diffop">
				<span class="diff{@diffop}">
					<span class="unmatched" status="invalid"><xsl:value-of select="concat('\', @marker)"/></span>
					<xsl:comment>diffid:<xsl:value-of select="@diffid"/></xsl:comment>
				</span>
			</xsl:when>
			<xsl:otherwise>
				<span class="unmatched" status="invalid"><xsl:value-of select="concat('\', @marker)"/></span>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- The tokens of a compared text end in the space their last line break became; the last
		text leaves it out, so that the text shown gives back the text compared. -->
	<xsl:template match="text()[not(following::text())]">
		<xsl:value-of select="substring(., 1, string-length(.) - number(substring(., string-length(.)) = ' '))"/>
	</xsl:template>

	<!-- Changed text of the side shown. -->
	<xsl:template match="text">
		<span class="diff{@diffop}">
			<xsl:apply-templates/>
			<xsl:comment>diffid:<xsl:value-of select="@diffid"/></xsl:comment>
		</span>
	</xsl:template>

	<!-- Text of the other side, as its USFM. -->
	<xsl:template match="text[@difftext]">
		<xsl:choose>
			<xsl:when test="@diffop = $HideDiffOp">
				<span class="hiddentext"><xsl:comment>diffid:<xsl:value-of select="@diffid"/></xsl:comment></span>
			</xsl:when>
			<xsl:otherwise>
				<span>
					<xsl:attribute name="class">
						<xsl:choose>
							<xsl:when test="@diffop = 'remove'">removedtext</xsl:when>
							<xsl:otherwise>addedtext</xsl:otherwise>
						</xsl:choose>
					</xsl:attribute>
					<xsl:value-of select="@difftext"/>
					<xsl:comment><xsl:value-of select="ext:EscapeComment(string(@difftext))"/></xsl:comment>
					<xsl:comment>diffid:<xsl:value-of select="@diffid"/></xsl:comment>
				</span>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>
</xsl:stylesheet>
