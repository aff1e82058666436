<?xml version="1.0" encoding="utf-8"?>
<!--
	Standard view, forward: USFX (as UsfmToXml writes it) to the XHTML fragment the editor shows.
	The USFM text of each marker goes in a comment "usfm:N:TEXT" where the marker stands (TEXT
	escaped by ext:EscapeComment; N = how many characters shown as text the comment accounts for),
	so Standard-Reverse.xslt gets the USFM back. Verse and chapter elements get the ids
	cv<chapter>_<verse>, every styled element the class usfm_<marker> and its status attribute.
	A note's caller span holds the note's marker, caller and escaped content as its comments 1-3
	(the note dialog reads and writes them) and keeps the original content as comment 5.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:ext="urn:extensions" exclude-result-prefixes="ext">
	<xsl:output method="xml" omit-xml-declaration="yes" indent="no" encoding="utf-8"/>
	<xsl:param name="scrTextDir"/>
	<xsl:variable name="crlf" select="'&#13;&#10;'"/>

	<xsl:template name="usfm">
		<xsl:param name="text"/>
		<xsl:param name="shown" select="0"/>
		<xsl:comment>usfm:<xsl:value-of select="$shown"/>:<xsl:value-of select="ext:EscapeComment(string($text))"/></xsl:comment>
	</xsl:template>

	<xsl:template match="/usfm">
		<div class="usfm"><xsl:apply-templates/></div>
	</xsl:template>

	<xsl:template match="book">
		<p class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ', @id, ' ')"/>
			</xsl:call-template>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="chapter">
		<p class="usfm_{@style}" id="cv{@number}_0">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ', @number, ' ')"/>
				<xsl:with-param name="shown" select="string-length(@number)"/>
			</xsl:call-template>
			<xsl:value-of select="@number"/>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="para">
		<p class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat($crlf, '\', @style, ' ')"/>
			</xsl:call-template>
			<xsl:apply-templates/>
		</p>
	</xsl:template>

	<xsl:template match="verse">
		<xsl:variable name="chapter" select="preceding::chapter[1]"/>
		<span class="usfm_{@style}">
			<xsl:if test="$chapter">
				<xsl:attribute name="id">cv<xsl:value-of select="$chapter/@number"/>_<xsl:value-of select="@number"/></xsl:attribute>
			</xsl:if>
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat('\', @style, ' ', @number, ' ')"/>
				<xsl:with-param name="shown" select="string-length(@number)"/>
			</xsl:call-template>
			<xsl:value-of select="@number"/>
			<xsl:apply-templates/>
		</span>
	</xsl:template>

	<xsl:template match="char">
		<span class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat('\', @style, ' ')"/>
			</xsl:call-template>
			<xsl:apply-templates/>
			<xsl:if test="not(@closed = 'false')">
				<xsl:call-template name="usfm">
					<xsl:with-param name="text" select="concat('\', @style, '*')"/>
				</xsl:call-template>
			</xsl:if>
		</span>
	</xsl:template>

	<!-- The caller letter counts the notes with caller "+" in the chapter; it is not USFM. -->
	<xsl:template match="note">
		<xsl:variable name="content"><xsl:apply-templates mode="usfm"/></xsl:variable>
		<xsl:variable name="shown">
			<xsl:choose>
				<xsl:when test="@caller = '+'"><xsl:number level="any" count="note[@caller = '+']" from="chapter" format="a"/></xsl:when>
				<xsl:when test="@caller = ''">*</xsl:when>
				<xsl:otherwise><xsl:value-of select="@caller"/></xsl:otherwise>
			</xsl:choose>
		</xsl:variable>
		<span class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<span class="caller">
				<xsl:value-of select="$shown"/>
				<xsl:comment><xsl:value-of select="@style"/></xsl:comment>
				<xsl:comment><xsl:value-of select="@caller"/></xsl:comment>
				<xsl:comment><xsl:value-of select="ext:EscapeComment(string($content))"/></xsl:comment>
				<xsl:call-template name="usfm">
					<xsl:with-param name="text" select="concat('\', @style, ' ', @caller, ' ')"/>
					<xsl:with-param name="shown" select="string-length($shown)"/>
				</xsl:call-template>
				<xsl:comment><xsl:value-of select="ext:EscapeComment(string($content))"/></xsl:comment>
			</span>
			<xsl:apply-templates/>
			<xsl:if test="not(@closed = 'false')">
				<xsl:call-template name="usfm">
					<xsl:with-param name="text" select="concat('\', @style, '*')"/>
				</xsl:call-template>
			</xsl:if>
		</span>
	</xsl:template>

	<!-- An annotation the Annotator spliced in; the annotation handlers read its id from its last comment. -->
	<xsl:template match="annot">
		<span class="annot_{@style}">
			<xsl:if test="@icon"><img src="{@icon}"/></xsl:if>
			<xsl:apply-templates/>
			<xsl:comment><xsl:value-of select="@id"/></xsl:comment>
		</span>
	</xsl:template>

	<!-- FigureEditHandler finds a figure by its first child, the comment "figure:<fields>". -->
	<xsl:template match="figure">
		<xsl:variable name="fields" select="concat(@desc, '|', @file, '|', @size, '|', @loc, '|', @copy, '|', @cap, '|', @ref)"/>
		<span class="usfm_{@style}">
			<xsl:copy-of select="@status"/>
			<xsl:comment>figure:<xsl:value-of select="$fields"/></xsl:comment>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat('\', @style, ' ', $fields, '\', @style, '*')"/>
				<xsl:with-param name="shown" select="5"/>
			</xsl:call-template>
			<xsl:text>[fig]</xsl:text>
		</span>
	</xsl:template>

	<xsl:template match="link">
		<a class="usfm_{@style}" href="{@target}">
			<xsl:copy-of select="@status"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat('\', @style, ' ')"/>
			</xsl:call-template>
			<xsl:value-of select="@display"/>
			<xsl:call-template name="usfm">
				<xsl:with-param name="text" select="concat('|', @target, '\', @style, '*')"/>
			</xsl:call-template>
		</a>
	</xsl:template>

	<!-- An end marker with nothing to end is shown as text, so it stays USFM as it is. -->
	<xsl:template match="unmatched">
		<span class="unmatched" status="invalid"><xsl:value-of select="concat('\', @marker)"/></span>
	</xsl:template>

	<!-- The last child of an annotation span is the comment holding its id. -->
	<xsl:template match="annot">
		<span class="annot_{@style}">
			<xsl:apply-templates/>
			<xsl:if test="@icon"><img src="{@icon}"/></xsl:if>
			<xsl:comment><xsl:value-of select="@id"/></xsl:comment>
		</span>
	</xsl:template>

	<!-- Mode usfm gives the USFM of a note's content. -->
	<xsl:template match="char" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ')"/>
		<xsl:apply-templates mode="usfm"/>
		<xsl:if test="not(@closed = 'false')"><xsl:value-of select="concat('\', @style, '*')"/></xsl:if>
	</xsl:template>

	<xsl:template match="verse" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @number, ' ')"/>
	</xsl:template>

	<xsl:template match="link" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @display, '|', @target, '\', @style, '*')"/>
	</xsl:template>

	<xsl:template match="figure" mode="usfm">
		<xsl:value-of select="concat('\', @style, ' ', @desc, '|', @file, '|', @size, '|', @loc, '|', @copy, '|', @cap, '|', @ref, '\', @style, '*')"/>
	</xsl:template>

	<xsl:template match="unmatched" mode="usfm">
		<xsl:value-of select="concat('\', @marker)"/>
	</xsl:template>
</xsl:stylesheet>
