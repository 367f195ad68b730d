// Stand-in for TinyMCE 3, which no registry serves; it hands each TinyMCE 3 call the code makes on to
// tinymce 4.9 from npm (node_modules/tinymce/tinymce.min.js, loaded before this file as window.tinymce).
// Offers only tinyMCE.init, tinyMCE.execCommand('mceAddControl', false, id) and tinyMCE.get(id).
(function (tinymce) {
  tinymce.baseURL = '/node_modules/tinymce';
  tinymce.suffix = '.min';

  // TinyMCE 3 button -> [TinyMCE 4 button, plugin that provides it when the core does not].
  var buttons = {
    '|': ['|'], newdocument: ['newdocument'], bold: ['bold'], italic: ['italic'], underline: ['underline'],
    justifyleft: ['alignleft'], justifycenter: ['aligncenter'], justifyright: ['alignright'], justifyfull: ['alignjustify'],
    fontselect: ['fontselect'], fontsizeselect: ['fontsizeselect'], formatselect: ['formatselect'],
    removeformat: ['removeformat'], charmap: ['charmap', 'charmap'],
    cut: ['cut'], copy: ['copy'], paste: ['paste'], bullist: ['bullist'], numlist: ['numlist'],
    outdent: ['outdent'], indent: ['indent'], undo: ['undo'], redo: ['redo'],
    link: ['link', 'link'], unlink: ['unlink', 'link'], image: ['image', 'image'], media: ['media', 'media'],
    code: ['code', 'code'], preview: ['preview', 'preview'],
    forecolor: ['forecolor', 'textcolor'], backcolor: ['backcolor', 'textcolor'],
    sub: ['subscript'], sup: ['superscript']
  };
  var settings4; // TinyMCE 4 form of the settings given to tinyMCE.init

  window.tinyMCE = {
    // Remembers the settings; editors are created later by mceAddControl (mode / editor_selector unused).
    init: function (s) {
      var plugins = (s.plugins || '').split(',').filter(Boolean);
      var toolbar = function (list) {
        return (list || '').split(',').filter(function (b) { return buttons[b]; }).map(function (b) {
          var plugin = buttons[b][1];
          if (plugin && plugins.indexOf(plugin) < 0) plugins.push(plugin);
          return buttons[b][0];
        }).join(' ');
      };
      settings4 = {
        theme: 'modern', skin: 'lightgray', menubar: false,
        toolbar1: toolbar(s.theme_advanced_buttons1), toolbar2: toolbar(s.theme_advanced_buttons2),
        plugins: plugins.join(' '),
        height: s.height, document_base_url: s.document_base_url, forced_root_block: s.forced_root_block,
        link_list: s.external_link_list_url, // answers JSON [{title, value}]
        statusbar: !!s.theme_advanced_statusbar_location && s.theme_advanced_statusbar_location !== 'none',
        resize: !!s.theme_advanced_resizing,
        // The callback comes as a dotted global name; it is looked up on each call.
        urlconverter_callback: function (url, node, onSave, name) {
          var path = s.urlconverter_callback.split('.'), fn = path.pop();
          var owner = path.reduce(function (o, key) { return o[key]; }, window);
          return owner[fn](url, node, onSave, name);
        }
      };
    },

    // Only 'mceAddControl' is used: builds the editor for the textarea with that id.
    execCommand: function (command, ui, id) {
      tinymce.init(Object.assign({}, settings4, { target: document.getElementById(id) }));
    },

    // The tinymce 4 editor (isDirty, getContent), or null before mceAddControl.
    get: function (id) {
      return tinymce.get(id);
    }
  };
})(window.tinymce);
