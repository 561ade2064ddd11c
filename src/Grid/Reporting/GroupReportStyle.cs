/*
 * Holds the print style of a grid group as a sparse set of optional values. Each value is kept in
 * the inherited Properties store under its own private static key object. Every property follows
 * one pattern: the getter returns the stored value or a fallback, the setter stores a value and
 * raises a matching change event, an Is...Defined property tells whether a value is stored, and
 * Reset... removes it so the fallback applies again. Nested styles (borders, header, footer, group
 * manager and summary rows) are created and stored the first time their getter is read, so they
 * can be edited in place. XML serialization goes through hidden Xml... twins that return null for
 * anything unset, which keeps unset values out of the output.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Xceed.Grid.Reporting
{
    /// <summary>
    /// Group-level report style. It adds group-specific values on top of what
    /// GridElementReportStyle provides, all read and written through the same Properties store.
    /// Each value is either set explicitly on this instance or falls back to a default computed
    /// here.
    /// </summary>
    public class GroupReportStyle : GridElementReportStyle
    {
        /// <summary>
        /// Creates a style with nothing defined. Every getter returns its fallback until a value is
        /// set or a nested style is read.
        /// </summary>
        public GroupReportStyle()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone. All copying is left to the base constructor, and event
        /// subscriptions on this instance are not carried over by it.
        /// </summary>
        protected GroupReportStyle( GroupReportStyle groupReportStyle )
          : base( groupReportStyle )
        {
        }

        /// <summary>
        /// Builds the copy through the copy constructor, so the clone is a GroupReportStyle rather
        /// than the base type. A subclass that does not override this gets a GroupReportStyle back,
        /// not its own type.
        /// </summary>
        public override object Clone()
        {
            return new GroupReportStyle( this );
        }

        /// <summary>
        /// Identity key for the top border in Properties. A plain object instance is unique, so no
        /// other property can collide with it, and being static it is shared by all instances.
        /// </summary>
        private static readonly object TopBorderPropertyKey = new object();

        /// <summary>
        /// Top border line. The getter never returns null: on the first read it creates an empty
        /// ReportLine and stores it, so callers can set its members directly and the change sticks.
        /// As a side effect, merely reading it makes IsTopBorderDefined true.
        /// </summary>
        [TypeConverter( typeof( Grid.Reporting.Design.ReportLineConverter ) )]
        [Category( "Appearance" )]
        [XmlIgnore]
        [Description( "The report style of the group's top border." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        [Grid.Reporting.Design.EndUserDisplayName( "Line Above" )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        public ReportLine TopBorder
        {
            get
            {
                // Returns the stored line when one exists, including one stored by the
                // XmlTopBorder setter during deserialization.
                if( Properties.Contains( TopBorderPropertyKey ) )
                    return ( ReportLine )Properties[ TopBorderPropertyKey ];

                // The new line is stored before it is returned, so later reads hand back the same
                // instance and edits made to it are kept.
                ReportLine reportLine = new ReportLine();
                Properties[ TopBorderPropertyKey ] = reportLine;
                return reportLine;
            }
        }

        /// <summary>
        /// True once a line is stored, whether it came from deserialization or just from reading
        /// TopBorder. It says nothing about whether the line has any values of its own set.
        /// </summary>
        [Browsable( false )]
        public bool IsTopBorderDefined
        {
            get
            {
                return Properties.Contains( TopBorderPropertyKey );
            }
        }

        /// <summary>
        /// Drops the stored line so the next TopBorder read creates a fresh empty one. No event is
        /// raised, unlike the Reset methods of the scalar properties below.
        /// </summary>
        public void ResetTopBorder()
        {
            if( Properties.Contains( TopBorderPropertyKey ) )
                Properties.Remove( TopBorderPropertyKey );
        }

        /// <summary>
        /// Decides whether the top border carries anything worth writing. Being defined is not
        /// enough, because a read alone stores an empty line; the line must also have a dash style,
        /// fore color or thickness set. Example: code that only reads style.TopBorder to inspect it
        /// leaves a stored but empty line, and this returns false.
        /// </summary>
        private bool ShouldSerializeTopBorder()
        {
            if( !this.IsTopBorderDefined )
                return false;

            // The check above guarantees a stored line, so reading the property here returns that
            // line rather than creating a new one.
            ReportLine topBorder = TopBorder;
            return topBorder.IsDashStyleDefined || topBorder.IsForeColorDefined || topBorder.IsThicknessDefined;
        }

        /// <summary>
        /// XML twin of TopBorder, which is itself XmlIgnore. It is hidden from the designer and the
        /// editor so that only the serializer sees it.
        /// </summary>
        [XmlElement( "TopBorder" )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ReportLine XmlTopBorder
        {
            get
            {
                // Returning null for an empty or absent line keeps the element out of the output,
                // since the serializer skips null element values.
                if( !this.ShouldSerializeTopBorder() )
                    return null;

                return TopBorder;
            }
            set
            {
                // A null value, which the getter produces for an unset line, maps back to the
                // unset state. Storing null instead would make the TopBorder getter cast and
                // return null.
                if( value == null )
                {
                    ResetTopBorder();
                    return;
                }

                // The given instance is stored as is and replaces any existing line. Later
                // TopBorder reads return this same object.
                Properties[ TopBorderPropertyKey ] = value;
            }
        }

        /// <summary>
        /// Identity key for the bottom border, following the same pattern as the top border key.
        /// </summary>
        private static readonly object BottomBorderPropertyKey = new object();

        /// <summary>
        /// Bottom border line. It is created and stored on the first read in the same way as
        /// TopBorder, so reading it alone marks it as defined.
        /// </summary>
        [TypeConverter( typeof( Grid.Reporting.Design.ReportLineConverter ) )]
        [Description( "The report style of the group's bottom border." )]
        [Category( "Appearance" )]
        [XmlIgnore]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        [Grid.Reporting.Design.EndUserDisplayName( "Line Below" )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        public ReportLine BottomBorder
        {
            get
            {
                if( Properties.Contains( BottomBorderPropertyKey ) )
                    return ( ReportLine )Properties[ BottomBorderPropertyKey ];

                // The line is stored immediately so that edits to the returned line persist across
                // reads.
                ReportLine reportLine = new ReportLine();
                Properties[ BottomBorderPropertyKey ] = reportLine;
                return reportLine;
            }
        }

        /// <summary>
        /// True once any line is stored, including an empty one created by a read.
        /// </summary>
        [Browsable( false )]
        public bool IsBottomBorderDefined
        {
            get
            {
                return Properties.Contains( BottomBorderPropertyKey );
            }
        }

        /// <summary>
        /// Removes the stored line without raising an event. The next read builds a new empty one.
        /// </summary>
        public void ResetBottomBorder()
        {
            if( Properties.Contains( BottomBorderPropertyKey ) )
                Properties.Remove( BottomBorderPropertyKey );
        }

        /// <summary>
        /// Same test as for the top border: a stored line counts only if at least one of dash
        /// style, fore color or thickness is set on it.
        /// </summary>
        private bool ShouldSerializeBottomBorder()
        {
            if( !this.IsBottomBorderDefined )
                return false;

            // The line is known to be stored at this point, so reading the property returns it
            // rather than creating one.
            ReportLine bottomBorder = this.BottomBorder;
            return bottomBorder.IsDashStyleDefined || bottomBorder.IsForeColorDefined || bottomBorder.IsThicknessDefined;
        }

        /// <summary>
        /// XML twin of BottomBorder, visible only to the serializer.
        /// </summary>
        [XmlElement( "BottomBorder" )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ReportLine XmlBottomBorder
        {
            get
            {
                // Null keeps an empty or unset bottom border out of the XML.
                if( !this.ShouldSerializeBottomBorder() )
                    return null;

                return BottomBorder;
            }
            set
            {
                // Null resets the border rather than storing null, so BottomBorder keeps returning
                // a real line.
                if( value == null )
                {
                    ResetBottomBorder();
                    return;
                }

                // Stores the deserialized line directly, replacing any current one.
                Properties[ BottomBorderPropertyKey ] = value;
            }
        }

        /// <summary>
        /// Identity key for the collapsed flag.
        /// </summary>
        private static readonly object CollapsedPropertyKey = new object();

        /// <summary>
        /// Whether the group is printed collapsed. Unlike the lazily created nested styles, reading
        /// this never stores anything.
        /// </summary>
        [Category( "Appearance" )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        [Description( "Indicates if the group is collapsed when it is printed in the report." )]
        public bool Collapsed
        {
            get
            {
                // An absent key reads as false. The && short-circuits, so the cast runs only when
                // a value is stored.
                return Properties.Contains( CollapsedPropertyKey ) && ( bool )Properties[ CollapsedPropertyKey ];
            }
            set
            {
                // The guard skips only when an equal value is already stored. On a fresh style,
                // setting false still stores false and raises CollapsedChanged, even though the
                // effective value was already false. From then on IsCollapsedDefined is true and
                // the false is serialized.
                if( Properties.Contains( CollapsedPropertyKey ) && ( bool )Properties[ CollapsedPropertyKey ] == value )
                    return;

                // The event is raised after the value is stored, so handlers reading Collapsed see
                // the new value.
                Properties[ CollapsedPropertyKey ] = value;
                OnCollapsedChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsCollapsedDefined
        {
            get
            {
                return Properties.Contains( CollapsedPropertyKey );
            }
        }

        /// <summary>
        /// Raises CollapsedChanged only when a value was actually removed; resetting an unset flag
        /// does nothing.
        /// </summary>
        public void ResetCollapsed()
        {
            if( Properties.Contains( CollapsedPropertyKey ) )
            {
                Properties.Remove( CollapsedPropertyKey );
                OnCollapsedChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Serialization hook following the ShouldSerialize naming convention of
        /// System.ComponentModel. The flag is written whenever it has been stored, even if it
        /// equals the default false.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool ShouldSerializeCollapsed()
        {
            return this.IsCollapsedDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the Collapsed property is changed" )]
        public event EventHandler CollapsedChanged;

        /// <summary>
        /// Raises CollapsedChanged if any handlers are attached. Overrides can react to the change;
        /// skipping the base call stops the event from reaching subscribers.
        /// </summary>
        protected virtual void OnCollapsedChanged( EventArgs e )
        {
            if( this.CollapsedChanged != null )
            {
                this.CollapsedChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the footer row style.
        /// </summary>
        private static readonly object FooterRowPropertyKey = new object();

        /// <summary>
        /// Style for the rows in the group's footer section. Like the borders, the getter creates
        /// and stores an empty RowReportStyle on the first read and never returns null, so nested
        /// edits persist.
        /// </summary>
        [TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter, Xceed.Grid.v4.2.Design,Version=4.2.19072.22340, Culture=neutral, PublicKeyToken=ba83ff368b7563c6" )]
        [Description( "The report style of the rows contained in a group's FooterRows section." )]
        [Grid.Reporting.Design.EndUserBrowsable( false )]
        [XmlIgnore]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public RowReportStyle FooterRow
        {
            get
            {
                if( Properties.Contains( FooterRowPropertyKey ) )
                    return ( RowReportStyle )Properties[ FooterRowPropertyKey ];

                // The new style is stored before it is returned, so the caller edits the instance
                // kept in Properties.
                RowReportStyle rowReportStyle = new RowReportStyle();
                Properties[ FooterRowPropertyKey ] = rowReportStyle;
                return rowReportStyle;
            }
        }

        /// <summary>
        /// True once a footer style is stored, including an empty one created by a read.
        /// </summary>
        [Browsable( false )]
        public bool IsFooterRowDefined
        {
            get
            {
                return Properties.Contains( FooterRowPropertyKey );
            }
        }

        /// <summary>
        /// Removes the footer style without raising an event.
        /// </summary>
        public void ResetFooterRow()
        {
            if( Properties.Contains( FooterRowPropertyKey ) )
                Properties.Remove( FooterRowPropertyKey );
        }

        /// <summary>
        /// XML twin of FooterRow. Unlike the border twins, the getter checks only whether a style
        /// is stored, not whether it has any values set. A footer style that was merely read is
        /// therefore still written to XML.
        /// </summary>
        [XmlElement( "FooterRow" )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public RowReportStyle XmlFooterRow
        {
            get
            {
                if( !this.IsFooterRowDefined )
                    return null;

                return this.FooterRow;
            }
            set
            {
                // Null maps back to the unset state instead of being stored.
                if( value == null )
                {
                    ResetFooterRow();
                    return;
                }

                // The deserialized style replaces any stored footer style.
                Properties[ FooterRowPropertyKey ] = value;
            }
        }

        /// <summary>
        /// Identity key for the header row style.
        /// </summary>
        private static readonly object HeaderRowPropertyKey = new object();

        /// <summary>
        /// Style for the rows in the group's header section. It is created and stored on the first
        /// read, like FooterRow.
        /// </summary>
        [TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter, Xceed.Grid.v4.2.Design,Version=4.2.19072.22340, Culture=neutral, PublicKeyToken=ba83ff368b7563c6" )]
        [Description( "The report style of the rows contained in a group's HeaderRows section." )]
        [Grid.Reporting.Design.EndUserBrowsable( false )]
        [Category( "Appearance" )]
        [XmlIgnore]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public RowReportStyle HeaderRow
        {
            get
            {
                if( Properties.Contains( HeaderRowPropertyKey ) )
                    return ( RowReportStyle )Properties[ HeaderRowPropertyKey ];

                // The new style is stored so that later reads and edits use this same instance.
                RowReportStyle rowReportStyle = new RowReportStyle();
                Properties[ HeaderRowPropertyKey ] = rowReportStyle;
                return rowReportStyle;
            }
        }

        [Browsable( false )]
        public bool IsHeaderRowDefined
        {
            get
            {
                return Properties.Contains( HeaderRowPropertyKey );
            }
        }

        /// <summary>
        /// Removes the header style without raising an event. The next read creates a fresh one.
        /// </summary>
        public void ResetHeaderRow()
        {
            if( Properties.Contains( HeaderRowPropertyKey ) )
                Properties.Remove( HeaderRowPropertyKey );
        }

        /// <summary>
        /// XML twin of HeaderRow. It is written whenever a header style is stored, even if that
        /// style is empty.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [XmlElement( "HeaderRow" )]
        public RowReportStyle XmlHeaderRow
        {
            get
            {
                if( !this.IsHeaderRowDefined )
                    return null;

                return this.HeaderRow;
            }
            set
            {
                // A null from the serializer resets the header style rather than storing null.
                if( value == null )
                {
                    ResetHeaderRow();
                    return;
                }

                Properties[ HeaderRowPropertyKey ] = value;
            }
        }

        /// <summary>
        /// Identity key for the group manager row style.
        /// </summary>
        private static readonly object GroupManagerRowPropertyKey = new object();

        /// <summary>
        /// Style applied to the group's GroupManagerRows. It is created and stored on the first
        /// read, like the other row styles.
        /// </summary>
        [TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter, Xceed.Grid.v4.2.Design,Version=4.2.19072.22340, Culture=neutral, PublicKeyToken=ba83ff368b7563c6" )]
        [Description( "The report style of the GroupManagerRows contained in the group." )]
        [Grid.Reporting.Design.EndUserBrowsable( false )]
        [Category( "Appearance" )]
        [XmlIgnore]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public RowReportStyle GroupManagerRow
        {
            get
            {
                if( Properties.Contains( GroupManagerRowPropertyKey ) )
                    return ( RowReportStyle )Properties[ GroupManagerRowPropertyKey ];

                // The new style is stored before it is returned, so edits made to it are kept.
                RowReportStyle rowReportStyle = new RowReportStyle();
                Properties[ GroupManagerRowPropertyKey ] = rowReportStyle;
                return rowReportStyle;
            }
        }

        [Browsable( false )]
        public bool IsGroupManagerRowDefined
        {
            get
            {
                return Properties.Contains( GroupManagerRowPropertyKey );
            }
        }

        /// <summary>
        /// Removes the stored style without raising an event.
        /// </summary>
        public void ResetGroupManagerRow()
        {
            if( Properties.Contains( GroupManagerRowPropertyKey ) )
                this.Properties.Remove( GroupManagerRowPropertyKey );
        }

        /// <summary>
        /// XML twin of GroupManagerRow. It returns null when nothing is stored, and otherwise the
        /// stored style as is.
        /// </summary>
        [XmlElement( "GroupManagerRow" )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public RowReportStyle XmlGroupManagerRow
        {
            get
            {
                if( !this.IsGroupManagerRowDefined )
                    return null;

                return this.GroupManagerRow;
            }
            set
            {
                // Null resets the style instead of storing null.
                if( value == null )
                {
                    ResetGroupManagerRow();
                    return;
                }

                Properties[ GroupManagerRowPropertyKey ] = value;
            }
        }

        /// <summary>
        /// Identity key for the keep-together flag.
        /// </summary>
        private static readonly object KeepTogetherPropertyKey = new object();

        /// <summary>
        /// Whether the group's content should be kept together when printed. Unlike Collapsed, the
        /// fallback is the overridable DefaultKeepTogether rather than a fixed false.
        /// </summary>
        [Category( "Appearance" )]
        [Description( "Indicates if the content of the group should be kept together when it is printed in a report." )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        [Grid.Reporting.Design.EndUserDisplayName( "Avoid Splitting Groups" )]
        public bool KeepTogether
        {
            get
            {
                // A stored value always wins over the default, even when it equals the default.
                if( Properties.Contains( KeepTogetherPropertyKey ) )
                    return ( bool )Properties[ KeepTogetherPropertyKey ];

                return this.DefaultKeepTogether;
            }
            set
            {
                // Skips only when an equal value is already stored. The first assignment always
                // stores the value and raises KeepTogetherChanged, even if it matches the default.
                if( Properties.Contains( KeepTogetherPropertyKey ) && ( bool )Properties[ KeepTogetherPropertyKey ] == value )
                    return;

                Properties[ KeepTogetherPropertyKey ] = value;
                OnKeepTogetherChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Fallback used by KeepTogether when nothing is stored. A subclass can override it to
        /// change the default without storing a value, and ResetKeepTogether returns to it.
        /// </summary>
        protected virtual bool DefaultKeepTogether
        {
            get
            {
                return false;
            }
        }

        [Browsable( false )]
        public bool IsKeepTogetherDefined
        {
            get
            {
                return Properties.Contains( KeepTogetherPropertyKey );
            }
        }

        /// <summary>
        /// Removing the value makes KeepTogether fall back to DefaultKeepTogether. The event is
        /// raised only if something was removed.
        /// </summary>
        public void ResetKeepTogether()
        {
            if( Properties.Contains( KeepTogetherPropertyKey ) )
            {
                Properties.Remove( KeepTogetherPropertyKey );
                OnKeepTogetherChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The flag is written whenever a value is stored, whether or not it equals
        /// DefaultKeepTogether.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool ShouldSerializeKeepTogether()
        {
            return this.IsKeepTogetherDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the KeepTogether property is changed" )]
        public event EventHandler KeepTogetherChanged;

        /// <summary>
        /// Raises KeepTogetherChanged to any attached handlers. Overrides should call the base
        /// method to keep the event working.
        /// </summary>
        protected virtual void OnKeepTogetherChanged( EventArgs e )
        {
            if( this.KeepTogetherChanged != null )
            {
                this.KeepTogetherChanged( this, e );
            }
        }

        /// <summary>
        /// Alias of SideMarginWidth, marked obsolete. Reads and writes go straight through, so
        /// validation, storage and events are those of SideMarginWidth.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Obsolete( "The MarginWidth property is obsolete and has been replaced by the SideMarginWidth property." )]
        [Category( "Appearance" )]
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Xceed.Grid.Reporting.Design.EndUserDisplayName( "Left Margin Width" )]
        [Description( "The width of the group's margin, in hundredths of an inch." )]
        public int MarginWidth
        {
            get
            {
                return this.SideMarginWidth;
            }
            set
            {
                this.SideMarginWidth = value;
            }
        }

        /// <summary>
        /// Forwards to IsSideMarginWidthDefined; both names share one stored value.
        /// </summary>
        [Obsolete( "The IsMarginWidthDefined property is obsolete and has been replaced by the IsSideMarginWidthDefined property." )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool IsMarginWidthDefined
        {
            get
            {
                return this.IsSideMarginWidthDefined;
            }
        }

        /// <summary>
        /// Forwards to ResetSideMarginWidth, so it removes the same stored value and raises the
        /// events that method raises.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Obsolete( "The ResetMarginWidth method is obsolete and has been replaced by the ResetSideMarginWidth method." )]
        public void ResetMarginWidth()
        {
            this.ResetSideMarginWidth();
        }

        /// <summary>
        /// Gives the same answer as ShouldSerializeSideMarginWidth, since both names share one
        /// stored value.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        [Obsolete( "The ShouldSerializeMarginWidth method is obsolete and has been replaced by the ShouldSerializeSideMarginWidth method." )]
        public bool ShouldSerializeMarginWidth()
        {
            return this.IsSideMarginWidthDefined;
        }

        /// <summary>
        /// Raised by the SideMarginWidth setter just before SideMarginWidthChanged, so subscribers
        /// to this name hear about changes made through either property.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        [Obsolete( "The MarginWidthChanged event is obsolete and has been replaced by the SideMarginWidthChanged event." )]
        [Category( "Property Changed" )]
        [Description( "Raised when the value of the MarginWidth property is changed" )]
        public event EventHandler MarginWidthChanged;

        /// <summary>
        /// Raises MarginWidthChanged to any attached handlers. It is called from the
        /// SideMarginWidth setter.
        /// </summary>
        [Obsolete( "The OnMarginWidthChanged method is obsolete and has been replaced by the OnSideMarginWidthChanged method." )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        protected virtual void OnMarginWidthChanged( EventArgs e )
        {
            if( this.MarginWidthChanged != null )
            {
                this.MarginWidthChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key shared by SideMarginWidth and its MarginWidth alias.
        /// </summary>
        private static readonly object SideMarginWidthPropertyKey = new object();

        /// <summary>
        /// Side margin width of the group. Unlike TopMargin and BottomMargin there is no
        /// overridable default: an unset value reads as a fixed 10, which in the stated unit is a
        /// tenth of an inch.
        /// </summary>
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        [Description( "The width of the group's side margin, in hundredths of an inch." )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        [Grid.Reporting.Design.EndUserDisplayName( "Left Margin Width" )]
        public int SideMarginWidth
        {
            get
            {
                if( Properties.Contains( SideMarginWidthPropertyKey ) )
                    return ( int )Properties[ SideMarginWidthPropertyKey ];

                // Fixed fallback when nothing is stored; ResetSideMarginWidth returns the property
                // to this value.
                return 10;
            }
            set
            {
                // The equality check runs before validation, so assigning the value already stored
                // returns at once without checking it.
                if( Properties.Contains( SideMarginWidthPropertyKey ) && ( int )Properties[ SideMarginWidthPropertyKey ] == value )
                    return;

                // Negative widths are rejected, and the offending value is carried in the
                // exception; zero is allowed. Example: -5 throws, while 0 stores 0.
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "SideMarginWidth", value, "SideMarginWidth must be greater than or equal to zero." );

                // Stores the value, then raises MarginWidthChanged followed by
                // SideMarginWidthChanged, so handlers on either name see the new value.
                Properties[ SideMarginWidthPropertyKey ] = value;
                OnMarginWidthChanged( EventArgs.Empty );
                OnSideMarginWidthChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsSideMarginWidthDefined
        {
            get
            {
                return Properties.Contains( SideMarginWidthPropertyKey );
            }
        }

        /// <summary>
        /// Removing the value makes SideMarginWidth read 10 again. SideMarginWidthChanged is raised
        /// only when a value was removed.
        /// </summary>
        public void ResetSideMarginWidth()
        {
            if( Properties.Contains( SideMarginWidthPropertyKey ) )
            {
                Properties.Remove( SideMarginWidthPropertyKey );
                OnSideMarginWidthChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The width is written whenever a value is stored, even one equal to the fallback of 10.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool ShouldSerializeSideMarginWidth()
        {
            return this.IsSideMarginWidthDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the SideMarginWidth property is changed" )]
        public event EventHandler SideMarginWidthChanged;

        /// <summary>
        /// Raises SideMarginWidthChanged to attached handlers. Overrides should call the base
        /// method to keep the event.
        /// </summary>
        protected virtual void OnSideMarginWidthChanged( EventArgs e )
        {
            if( this.SideMarginWidthChanged != null )
            {
                this.SideMarginWidthChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the top margin.
        /// </summary>
        private static readonly object TopMarginPropertyKey = new object();

        /// <summary>
        /// Space above the group. When nothing is stored, reads fall back to the overridable
        /// DefaultTopMargin.
        /// </summary>
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        [Description( "The height of the group's top margin, in hundredths of an inch." )]
        [Grid.Reporting.Design.EndUserDisplayName( "Margin Above" )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        public int TopMargin
        {
            get
            {
                if( Properties.Contains( TopMarginPropertyKey ) )
                    return ( int )Properties[ TopMarginPropertyKey ];

                return this.DefaultTopMargin;
            }
            set
            {
                // An equal stored value returns early without validation. Any other value must be
                // zero or more.
                if( Properties.Contains( TopMarginPropertyKey ) && ( int )Properties[ TopMarginPropertyKey ] == value )
                    return;

                // Example: TopMargin = -1 throws ArgumentOutOfRangeException and leaves the stored
                // value unchanged.
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "TopMargin", value, "TopMargin must be greater than or equal to zero." );

                // The event follows the store, so handlers read the new margin.
                Properties[ TopMarginPropertyKey ] = value;
                OnTopMarginChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsTopMarginDefined
        {
            get
            {
                return Properties.Contains( TopMarginPropertyKey );
            }
        }

        /// <summary>
        /// Fallback of 0 used when no top margin is stored. Subclasses can override it to change
        /// the unset value without storing one.
        /// </summary>
        protected virtual int DefaultTopMargin
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Removing the value makes TopMargin read DefaultTopMargin again. The event fires only if
        /// a value was removed.
        /// </summary>
        public void ResetTopMargin()
        {
            if( Properties.Contains( TopMarginPropertyKey ) )
            {
                Properties.Remove( TopMarginPropertyKey );
                OnTopMarginChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The margin is written whenever a value is stored, even one equal to the default.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool ShouldSerializeTopMargin()
        {
            return this.IsTopMarginDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the TopMargin property is changed" )]
        public event EventHandler TopMarginChanged;

        /// <summary>
        /// Raises TopMarginChanged to attached handlers.
        /// </summary>
        protected virtual void OnTopMarginChanged( EventArgs e )
        {
            if( this.TopMarginChanged != null )
            {
                this.TopMarginChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the bottom margin.
        /// </summary>
        private static readonly object BottomMarginPropertyKey = new object();

        /// <summary>
        /// Space below the group, with the same validation and fallback scheme as TopMargin but
        /// using DefaultBottomMargin.
        /// </summary>
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        [Description( "The height of the group's bottom margin, in hundredths of an inch." )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        [Grid.Reporting.Design.EndUserDisplayName( "Margin Below" )]
        public int BottomMargin
        {
            get
            {
                if( Properties.Contains( BottomMarginPropertyKey ) )
                    return ( int )Properties[ BottomMarginPropertyKey ];

                return this.DefaultBottomMargin;
            }
            set
            {
                // Assigning the stored value again does nothing and raises no event. Negative
                // values are rejected after this check.
                if( Properties.Contains( BottomMarginPropertyKey ) && ( int )Properties[ BottomMarginPropertyKey ] == value )
                    return;

                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "BottomMargin", value, "BottomMargin must be greater than or equal to zero." );

                // The value is stored first and the event raised afterwards, so
                // BottomMarginChanged handlers see the new value.
                Properties[ BottomMarginPropertyKey ] = value;
                OnBottomMarginChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsBottomMarginDefined
        {
            get
            {
                return Properties.Contains( BottomMarginPropertyKey );
            }
        }

        /// <summary>
        /// Fallback of 0 used when no bottom margin is stored; subclasses can override it.
        /// </summary>
        protected virtual int DefaultBottomMargin
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Reverts to DefaultBottomMargin, and raises BottomMarginChanged only if a value was
        /// stored.
        /// </summary>
        public void ResetBottomMargin()
        {
            if( Properties.Contains( BottomMarginPropertyKey ) )
            {
                Properties.Remove( BottomMarginPropertyKey );
                OnBottomMarginChanged( EventArgs.Empty );
            }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool ShouldSerializeBottomMargin()
        {
            return this.IsBottomMarginDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the BottomMargin property is changed" )]
        public event EventHandler BottomMarginChanged;

        /// <summary>
        /// Raises BottomMarginChanged to attached handlers.
        /// </summary>
        protected virtual void OnBottomMarginChanged( EventArgs e )
        {
            if( this.BottomMarginChanged != null )
            {
                this.BottomMarginChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the page break setting.
        /// </summary>
        private static readonly object PageBreakPropertyKey = new object();

        /// <summary>
        /// Controls when page breaks are inserted around the group. When nothing is stored, reads
        /// fall back to DefaultPageBreak. Any enum value is accepted, with no range check.
        /// </summary>
        [Description( "Indicates when a page break should be applied." )]
        [Category( "Appearance" )]
        [Grid.Reporting.Design.EndUserGlobalBrowsable( false )]
        [Grid.Reporting.Design.EndUserDisplayName( "Insert Page Breaks" )]
        public Grid.Reporting.PageBreak PageBreak
        {
            get
            {
                if( Properties.Contains( PageBreakPropertyKey ) )
                    return ( Grid.Reporting.PageBreak )Properties[ PageBreakPropertyKey ];

                return this.DefaultPageBreak;
            }
            set
            {
                // Skips only when an equal value is stored, so the first assignment of
                // PageBreak.None still stores it and raises PageBreakChanged.
                if( Properties.Contains( PageBreakPropertyKey ) && ( Grid.Reporting.PageBreak )Properties[ PageBreakPropertyKey ] == value )
                    return;

                Properties[ PageBreakPropertyKey ] = value;
                OnPageBreakChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Fallback of PageBreak.None when nothing is stored; subclasses can override it.
        /// </summary>
        protected virtual Grid.Reporting.PageBreak DefaultPageBreak
        {
            get
            {
                return Grid.Reporting.PageBreak.None;
            }
        }

        [Browsable( false )]
        public bool IsPageBreakDefined
        {
            get
            {
                return Properties.Contains( PageBreakPropertyKey );
            }
        }

        /// <summary>
        /// Reverts to DefaultPageBreak. PageBreakChanged fires only if a value was removed.
        /// </summary>
        public void ResetPageBreak()
        {
            if( Properties.Contains( PageBreakPropertyKey ) )
            {
                Properties.Remove( PageBreakPropertyKey );
                OnPageBreakChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The setting is written whenever a value is stored, even one equal to DefaultPageBreak.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool ShouldSerializePageBreak()
        {
            return this.IsPageBreakDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the PageBreak property is changed" )]
        public event EventHandler PageBreakChanged;

        /// <summary>
        /// Raises PageBreakChanged to attached handlers.
        /// </summary>
        protected virtual void OnPageBreakChanged( EventArgs e )
        {
            if( this.PageBreakChanged != null )
            {
                this.PageBreakChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the row height.
        /// </summary>
        private static readonly object RowHeightPropertyKey = new object();

        /// <summary>
        /// Height of the rows in the group. An unset value reads as 0, which the description
        /// defines as sizing to content.
        /// </summary>
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        [Description( "The height in hundredths of an inch of the rows contained in the group. If set to 0, automatically sized to the row content." )]
        [Grid.Reporting.Design.EndUserDisplayName( "Row Height" )]
        public int RowHeight
        {
            get
            {
                if( Properties.Contains( RowHeightPropertyKey ) )
                    return ( int )Properties[ RowHeightPropertyKey ];

                return 0;
            }
            set
            {
                // Validation runs first here, so a negative value throws whatever is stored.
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "RowHeight", value, "RowHeight must be greater than or equal to zero." );

                // Assigning the stored height again does nothing and raises no event.
                if( Properties.Contains( RowHeightPropertyKey ) && ( int )Properties[ RowHeightPropertyKey ] == value )
                    return;

                // The value is stored first, then RowHeightChanged handlers are notified.
                Properties[ RowHeightPropertyKey ] = value;
                OnRowHeightChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsRowHeightDefined
        {
            get
            {
                return Properties.Contains( RowHeightPropertyKey );
            }
        }

        /// <summary>
        /// Reverts to 0, meaning automatic sizing. RowHeightChanged fires only if a value was
        /// removed.
        /// </summary>
        public void ResetRowHeight()
        {
            if( Properties.Contains( RowHeightPropertyKey ) )
            {
                Properties.Remove( RowHeightPropertyKey );
                OnRowHeightChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The height is written whenever one is stored, including an explicit 0.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool ShouldSerializeRowHeight()
        {
            return this.IsRowHeightDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the RowHeight property is changed" )]
        public event EventHandler RowHeightChanged;

        /// <summary>
        /// Raises RowHeightChanged to attached handlers.
        /// </summary>
        protected virtual void OnRowHeightChanged( EventArgs e )
        {
            if( this.RowHeightChanged != null )
            {
                this.RowHeightChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the row height expansion mode.
        /// </summary>
        private static readonly object RowHeightExpansionPropertyKey = new object();

        /// <summary>
        /// How rows in the group grow to fit their content. An unset value reads as
        /// RowHeightExpansion.NeverExpand, and the setter accepts any enum value.
        /// </summary>
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        [Description( "Indicates how the height of the rows in the group expands to their content." )]
        [Grid.Reporting.Design.EndUserDisplayName( "Row Height Expansion" )]
        public RowHeightExpansion RowHeightExpansion
        {
            get
            {
                if( Properties.Contains( RowHeightExpansionPropertyKey ) )
                    return ( RowHeightExpansion )Properties[ RowHeightExpansionPropertyKey ];

                return Grid.Reporting.RowHeightExpansion.NeverExpand;
            }
            set
            {
                // An equal stored value returns early. The first explicit assignment always stores
                // the value and raises the event, even when it is NeverExpand.
                if( Properties.Contains( RowHeightExpansionPropertyKey ) && ( Grid.Reporting.RowHeightExpansion )Properties[ RowHeightExpansionPropertyKey ] == value )
                    return;

                Properties[ RowHeightExpansionPropertyKey ] = value;
                OnRowHeightExpansionChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsRowHeightExpansionDefined
        {
            get
            {
                return Properties.Contains( RowHeightExpansionPropertyKey );
            }
        }

        /// <summary>
        /// Reverts to NeverExpand. RowHeightExpansionChanged fires only if a value was removed.
        /// </summary>
        public void ResetRowHeightExpansion()
        {
            if( Properties.Contains( RowHeightExpansionPropertyKey ) )
            {
                Properties.Remove( RowHeightExpansionPropertyKey );
                OnRowHeightExpansionChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The mode is written whenever one is stored, even an explicit NeverExpand.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool ShouldSerializeRowHeightExpansion()
        {
            return this.IsRowHeightExpansionDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the RowHeightExpansion property is changed" )]
        public event EventHandler RowHeightExpansionChanged;

        /// <summary>
        /// Raises RowHeightExpansionChanged to attached handlers.
        /// </summary>
        protected virtual void OnRowHeightExpansionChanged( EventArgs e )
        {
            if( this.RowHeightExpansionChanged != null )
            {
                this.RowHeightExpansionChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the row height expansion limit.
        /// </summary>
        private static readonly object RowHeightExpansionLimitPropertyKey = new object();

        /// <summary>
        /// Cap on how tall rows may grow. A value of 0, which is also the unset value, means there
        /// is no cap. Example: 150 caps rows at one and a half inches.
        /// </summary>
        [Category( "Appearance" )]
        [Grid.Reporting.Design.EndUserDisplayName( "Row Height Expansion Limit" )]
        [Editor( "Xceed.Grid.Reporting.Design.UnitValueEditor, Xceed.Grid.v4.2,Version=4.2.19072.22340, Culture=neutral,PublicKeyToken=ba83ff368b7563c6", typeof( System.Drawing.Design.UITypeEditor ) )]
        [Description( "The height limit, in hundredths of an inch, of the rows contained in the group. A value of 0 indicates there is no height limit." )]
        public int RowHeightExpansionLimit
        {
            get
            {
                if( Properties.Contains( RowHeightExpansionLimitPropertyKey ) )
                    return ( int )Properties[ RowHeightExpansionLimitPropertyKey ];

                return 0;
            }
            set
            {
                // Checked before the equality test, so any negative value throws. Zero is valid
                // and means no limit.
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "RowHeightExpansionLimit", value, "RowHeightExpansionLimit must by greater than or equal to 0." );

                if( Properties.Contains( RowHeightExpansionLimitPropertyKey ) && ( int )Properties[ RowHeightExpansionLimitPropertyKey ] == value )
                    return;

                // The value is stored first, then RowHeightExpansionLimitChanged is raised.
                Properties[ RowHeightExpansionLimitPropertyKey ] = value;
                OnRowHeightExpansionLimitChanged( EventArgs.Empty );
            }
        }

        [Browsable( false )]
        public bool IsRowHeightExpansionLimitDefined
        {
            get
            {
                return Properties.Contains( RowHeightExpansionLimitPropertyKey );
            }
        }

        /// <summary>
        /// Reverts to 0, meaning no limit. The event fires only if a value was removed.
        /// </summary>
        public void ResetRowHeightExpansionLimit()
        {
            if( Properties.Contains( RowHeightExpansionLimitPropertyKey ) )
            {
                Properties.Remove( RowHeightExpansionLimitPropertyKey );
                OnRowHeightExpansionLimitChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The limit is written whenever one is stored, including an explicit 0.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [Browsable( false )]
        public bool ShouldSerializeRowHeightExpansionLimit()
        {
            return this.IsRowHeightExpansionLimitDefined;
        }

        [Category( "Property Changed" )]
        [Description( "Raised when the value of the RowHeightExpansionLimit property is changed" )]
        public event EventHandler RowHeightExpansionLimitChanged;

        /// <summary>
        /// Raises RowHeightExpansionLimitChanged to attached handlers.
        /// </summary>
        protected virtual void OnRowHeightExpansionLimitChanged( EventArgs e )
        {
            if( this.RowHeightExpansionLimitChanged != null )
            {
                this.RowHeightExpansionLimitChanged( this, e );
            }
        }

        /// <summary>
        /// Identity key for the summary row style.
        /// </summary>
        private static readonly object SummaryRowPropertyKey = new object();

        /// <summary>
        /// Style of the group's SummaryRows, typed as SummaryRowReportStyle. It is created and
        /// stored on the first read like the other nested styles, so it is never null and reading
        /// it marks it as defined.
        /// </summary>
        [Grid.Reporting.Design.EndUserBrowsable( false )]
        [Description( "The report style of the SummaryRows contained in the group." )]
        [TypeConverter( "Xceed.Grid.Design.BlankExpandableObjectConverter, Xceed.Grid.v4.2.Design,Version=4.2.19072.22340, Culture=neutral, PublicKeyToken=ba83ff368b7563c6" )]
        [Category( "Appearance" )]
        [XmlIgnore]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public SummaryRowReportStyle SummaryRow
        {
            get
            {
                if( Properties.Contains( SummaryRowPropertyKey ) )
                    return ( SummaryRowReportStyle )Properties[ SummaryRowPropertyKey ];

                // The new style is stored before it is returned, so edits made to it persist.
                SummaryRowReportStyle summaryRowStyle = new SummaryRowReportStyle();
                Properties[ SummaryRowPropertyKey ] = summaryRowStyle;
                return summaryRowStyle;
            }
        }

        [Browsable( false )]
        public bool IsSummaryRowDefined
        {
            get
            {
                return Properties.Contains( SummaryRowPropertyKey );
            }
        }

        /// <summary>
        /// Removes the summary style without raising an event.
        /// </summary>
        public void ResetSummaryRow()
        {
            if( Properties.Contains( SummaryRowPropertyKey ) )
                Properties.Remove( SummaryRowPropertyKey );
        }

        /// <summary>
        /// XML twin of SummaryRow. It returns null when nothing is stored, so the element is
        /// omitted, and otherwise the stored style even if that style is empty.
        /// </summary>
        [XmlElement( "SummaryRow" )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public SummaryRowReportStyle XmlSummaryRow
        {
            get
            {
                if( !this.IsSummaryRowDefined )
                    return null;

                return this.SummaryRow;
            }
            set
            {
                // Null resets the style instead of storing null, which keeps SummaryRow non-null.
                if( value == null )
                {
                    ResetSummaryRow();
                    return;
                }

                // The deserialized style replaces any current one.
                Properties[ SummaryRowPropertyKey ] = value;
            }
        }
    }
}
