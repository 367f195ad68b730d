// ParseEmList, called in the admin page through the compiled script.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { openAdmin } from './helpers/host.mjs';

let page, close;
before(async () => {
  ({ page, close } = await openAdmin());
  await page.waitForFunction(() => window.TelteTix && TelteTix.ParseEmList);
});
after(() => close?.());

test('Clean keeps one sorted entry per address from names, quoted names, bare addresses and vCards', async () => {
  const text = '"ann LEE" <Ann@Example.com>, Bob stone bob@stone.org; zed@z.net\n' +
    'BEGIN:VCARD\nVERSION:3.0\nFN:Cara Diaz\nEMAIL:cara@diaz.com\nEND:VCARD\nZED@Z.NET';
  const r = await page.evaluate((t) => TelteTix.ParseEmList.Clean(t), text);
  assert.deepEqual(r, ['"" <zed@z.net>', '"Ann Lee" <ann@example.com>', '"Bob Stone" <bob@stone.org>', '"Cara Diaz" <cara@diaz.com>']);
});

test('RemoveFromList, ToColumn and the empty string', async () => {
  const r = await page.evaluate(() => {
    const P = TelteTix.ParseEmList;
    return {
      removed: P.RemoveFromList('A@B.COM', '"A" <a@b.com>; "C" <c@d.com>'),
      comma: P.ToColumn('"A" <a@b.com> c@d.com', ','),
      plain: P.ToColumn('a@b.com'),
      parse: P.Parse(''),
      clean: P.Clean(''),
    };
  });
  assert.equal(r.removed, '"C" <c@d.com>;\r\n');
  assert.equal(r.comma, '"" <c@d.com>,\r\n"A" <a@b.com>,\r\n');
  assert.equal(r.plain, '"" <a@b.com>;\r\n');
  assert.equal(r.parse, null);
  assert.deepEqual(r.clean, []);
});
